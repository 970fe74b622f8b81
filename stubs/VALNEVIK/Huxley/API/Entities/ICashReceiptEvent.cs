// Stand-in for the accounting engine's receive money contract.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICashReceiptEvent : IBaseTransferEvent
    {
        int? AccountId { get; set; }
        int? CardId { get; set; }
        IPaymentDetails PaymentBankingDetails { get; set; }
        int? CategoryId { get; set; }
        bool IsNew { get; }
        IList<ICashReceiptEventLineBase> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
    }
}
