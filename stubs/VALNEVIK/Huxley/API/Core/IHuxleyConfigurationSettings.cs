// Stand-in for the host's configuration settings, as far as bank feeds read them.
using VALNEVIK.Huxley.Utilities.AwsSqs;
using VALNEVIK.Huxley.Utilities.AzureQueue;

namespace VALNEVIK.Huxley.API.Core
{
    public interface IHuxleyConfigurationSettings
    {
        string BankFeedsUrl { get; }
        string BankFeedsUrlSourceParameter { get; }
        int BankFeedsRequestTimeout { get; }
        string BankFeedsAutoMatchQueueConnectionString { get; }
        string BankFeedsAutoMatchQueueName { get; }
        SqsSettings BankFeedsAutoCategorySqsSettings { get; }
        ServiceBusSettings BankFeedsAutoCategoryServiceBusSettings { get; }
        bool IsRecordSuggestionDismissalFilterEnabled { get; }
        bool IsMatchTransactionByAvailableInformationRuleEnabled { get; }
        bool IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled { get; }
        bool IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled { get; }
        bool IsMatchTransactionForInvoiceOrBillBySameAmountRuleEnabled { get; }
        bool IsMatchTransactionByRefundRuleEnabled { get; }
    }
}
