// Stand-in for the accounting engine's business event types; InvoiceFull, BillFull and Transfer are other names of
// CustomerInvoice, SupplierBill and TransferMoney.
namespace VALNEVIK.Huxley.API.Enums
{
    public enum BusinessEventOfType
    {
        Unknown,
        CashPayment,
        CashReceipt,
        TransferMoney,
        ReceivePayment,
        BillPayment,
        SpendMoney,
        ReceiveMoney,
        PaySalesPrepayment,
        PayPurchasePrepayment,
        AdjustBill,
        AdjustInvoice,
        CustomerInvoice,
        SupplierBill,
        InvoiceFull = CustomerInvoice,
        BillFull = SupplierBill,
        Transfer = TransferMoney,
        CustomerPayments,
        SupplierPayments
    }
}
