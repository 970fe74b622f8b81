/*
 * Emits a bank feed event through the event emitter resolved from the company file's container. It
 * skips the event with an information log when the event, company file, container or emitter is
 * missing. Exceptions from these steps, including one thrown by the emitter, are caught and logged
 * rather than passed to the caller.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	/// <summary>
	/// Helper class to help emit the bank feed event through the event emitter
	/// </summary>
	public class EmitBankFeedEventHelper
	{
		private readonly ISAPICompanyFile _companyFile;
		private readonly ILogger _logger;
		public EmitBankFeedEventHelper(ISAPICompanyFile companyFile, ILogger logger)
		{
			_companyFile = companyFile;
			_logger = logger;
		}

		/// <summary>
		/// Emit events to event emitter
		/// </summary>
		/// <param name="eventDetails">The event detail</param>
		public void TryEmitBankFeedEvent<T>(IEvent<T> eventDetails) where T : BankfeedEventPayload
		{
			try
			{
				// The null check comes first because the later log messages read
				// eventDetails.EventId.
				if (eventDetails == null)
				{
					_logger.Information("Unable to emit a null event.");
					return;
				}
				if (_companyFile == null || _companyFile.Container == null)
				{
					_logger.Information("companyFile or companyFile.Container is null. Skipping event " + eventDetails.EventId + ".");
					return;
				}

				// The emitter is resolved on each call rather than held in a field.
				var eventEmitter = _companyFile.Container.Resolve<IEventEmitter>();
				if (eventEmitter == null)
				{
					_logger.Information("Event Emitter is null. Skipping event " + eventDetails.EventId + " for CompanyFile.");
					return;
				}

				_logger.Information("Emitting event " + eventDetails.EventId + " for CompanyFile.");
				eventEmitter.EmitEvent(eventDetails);
			}
			catch (Exception ex)
			{
				_logger.ErrorException("The TryEmitBankFeedEvent failed miserably", ex);
			}
		}
	}
}
