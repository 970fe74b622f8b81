/*
 * Identifiers returned after a business event changes: its event id plus an optional updated Guid
 * and integer id.
 */
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class BusinessEventResult
    {
        public Guid? UpdatedUid { get; set; }
        public string EventId { get; set; }
        public int? UpdatedId { get; set; }
    }
}
