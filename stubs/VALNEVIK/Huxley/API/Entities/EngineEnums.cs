// Stand-in for the accounting engine's entity enums.
namespace VALNEVIK.Huxley.API.Entities
{
    public enum TaxCodeType
    {
        Normal,
        Exempt,
        Exclusion,
        Group
    }

    public enum PurchaseRegisterType
    {
        Bill,
        PrepaymentOrder
    }

    public enum DeliveryIntention
    {
        None,
        Print
    }

    public enum BusinessEventStatus
    {
        Open,
        Completed,
        Reversed
    }

    public enum BusinessEventType
    {
        Other,
        CashPayment,
        CashReceipt
    }

    public enum SourceJournalType
    {
        GeneralJournal,
        SaleJournalType,
        PurchaseJournalType,
        CashPaymentJournal,
        CashReceiptsJournal,
        BankTransferJournal,
        TimeBilling
    }
}
