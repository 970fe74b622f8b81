// Stand-in for the data platform's telemetry publisher contract.
using System;

namespace VALNEVIK.Huxley.Utilities.DataPlatformTelemetry
{
    public interface IDataPlatformTelemetryPublisher
    {
        void EmitEvent(string telemetryType, Guid companyFileId, object payload);
    }
}
