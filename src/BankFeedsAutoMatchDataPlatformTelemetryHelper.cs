/*
 * Turns approved bank feed journal lines into Data Platform telemetry events, one event per line
 * whose matching type is Post, Match or Auto. The company file supplies both the file's GUID and,
 * through its container, the publisher. If either is missing, the whole batch is skipped with an
 * information log. A failure on a single line is logged and the loop moves on to the next line.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.DataPlatformTelemetry;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	/// <summary>
	/// Emits auto-matched bank feed events to the Data Platform telemetry.
	/// </summary>
	public class BankFeedsAutoMatchDataPlatformTelemetryHelper
	{
		/// <summary>
		/// Event type string passed to the publisher with every payload.
		/// </summary>
		private const string TelemetryType = "bankfeed-automatch-result";
		private readonly ISAPICompanyFile _companyFile;
		private readonly ILogger _logger;

		public BankFeedsAutoMatchDataPlatformTelemetryHelper(ISAPICompanyFile companyFile, ILogger logger)
		{
			_companyFile = companyFile;
			_logger = logger;
		}

		/// <summary>
		/// Emits a telemetry event for each approved journal line. System auto-emits always to Data Platform telemetry; no feature gate.
		/// </summary>
		public void TryEmitAutoMatchTelemetry(IEnumerable<IBankFeedJournalLine> approvedJournalLines)
		{
			// All three must be present before the GUID is read with .Value below, because a null
			// GUID would throw there, outside the per-line try.
			if (_companyFile == null || _companyFile.Container == null || _companyFile.Licence.DataFileGuid==null)
			{
				_logger.Information("BankFeedsAutoMatchDataPlatformTelemetry: companyFile or Container is null or companyFile.Licence.DataFileGuid is null. Skipping telemetry.");
				return;
			}
		
			var publisher = _companyFile.Container.Resolve<IDataPlatformTelemetryPublisher>();

			if (publisher == null)
			{
				_logger.Information("BankFeedsAutoMatchDataPlatformTelemetry: IDataPlatformTelemetryPublisher is null. Skipping telemetry.");
				return;
			}
			
			var companyFileId = _companyFile.Licence.DataFileGuid.Value;

			foreach (var journalLine in approvedJournalLines)
			{
				try
				{
					// MatchingType is cast to the enum; lines with any other matching type produce
					// no event.
					var matchingType = (BankFeedMatchingType)journalLine.MatchingType;
					if (matchingType != BankFeedMatchingType.Post
						&& matchingType != BankFeedMatchingType.Match
						&& matchingType != BankFeedMatchingType.Auto)
						continue;

					// ReceivedAt is stamped as each payload is built, so lines in one batch can
					// carry slightly different times.
					var payload = new BankFeedAutoMatchTelemetryPayload
					{
						CompanyFileId = companyFileId,
						BankFeedTransactionId = journalLine.BankFeedTransactionId,
						JournalLineId = journalLine.JournalLineId,
						MatchingType = matchingType.ToString(),
						ReceivedAt = DateTime.UtcNow
					};

					publisher.EmitEvent(TelemetryType, companyFileId, payload);
				}
				catch (Exception ex)
				{
					_logger.ErrorException(
						"BankFeedsAutoMatchDataPlatformTelemetry: failed to emit telemetry for CompanyFileId " +
						companyFileId + ", BankFeedTransactionId " + journalLine.BankFeedTransactionId + ".", ex);
				}
			}
		}
	}
}
