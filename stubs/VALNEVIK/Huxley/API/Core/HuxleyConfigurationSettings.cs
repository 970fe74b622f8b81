// Stand-in for the host's configuration settings, read from the host's settings file.
using VALNEVIK.Huxley.Utilities.AwsSqs;
using VALNEVIK.Huxley.Utilities.AzureQueue;

namespace VALNEVIK.Huxley.API.Core
{
    public class HuxleyConfigurationSettings : IHuxleyConfigurationSettings
    {
        public string BankFeedsUrl { get; set; }
        public string BankFeedsUrlSourceParameter { get; set; }
        public int BankFeedsRequestTimeout { get; set; }
        public string BankFeedsAutoMatchQueueConnectionString { get; set; }
        public string BankFeedsAutoMatchQueueName { get; set; }
        public SqsSettings BankFeedsAutoCategorySqsSettings { get; set; }
        public ServiceBusSettings BankFeedsAutoCategoryServiceBusSettings { get; set; }
        public bool IsRecordSuggestionDismissalFilterEnabled { get; set; }
        public bool IsMatchTransactionByAvailableInformationRuleEnabled { get; set; }
        public bool IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled { get; set; }
        public bool IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled { get; set; }
        public bool IsMatchTransactionForInvoiceOrBillBySameAmountRuleEnabled { get; set; }
        public bool IsMatchTransactionByRefundRuleEnabled { get; set; }
    }
}
