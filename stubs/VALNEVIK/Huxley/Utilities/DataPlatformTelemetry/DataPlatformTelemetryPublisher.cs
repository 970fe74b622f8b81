// Stand-in for the data platform's telemetry sink: it keeps what it is given, so a caller can read it.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.DataPlatformTelemetry
{
    public class DataPlatformTelemetryPublisher : IDataPlatformTelemetryPublisher
    {
        public List<Tuple<string, Guid, object>> Events { get; } = new List<Tuple<string, Guid, object>>();

        public void EmitEvent(string telemetryType, Guid companyFileId, object payload)
        {
            Events.Add(Tuple.Create(telemetryType, companyFileId, payload));
        }
    }
}
