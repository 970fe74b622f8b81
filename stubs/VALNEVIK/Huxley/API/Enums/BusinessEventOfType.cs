// Stand-in for the accounting engine's business event types; InvoiceFull, BillFull, Transfer, PaySalesPrepayment and
// PayPurchasePrepayment are other names of CustomerInvoice, SupplierBill, TransferMoney, ReceivePayment and BillPayment.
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
        PaySalesPrepayment = ReceivePayment,
        PayPurchasePrepayment = BillPayment,
        AdjustBill = 10,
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
