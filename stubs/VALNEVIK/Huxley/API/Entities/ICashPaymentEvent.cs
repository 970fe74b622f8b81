// Stand-in for the accounting engine's spend money contract.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICashPaymentEvent : IBaseTransferEvent
    {
        int? AccountId { get; set; }
        int? CardId { get; set; }
        string Address { get; set; }
        bool? TaxablePaymentsReporting { get; set; }
        int? CategoryId { get; set; }
        bool IsNew { get; }
        IList<ICashPaymentEventLineBase> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
    }
}
