// Stand-in for the host's validation codes, as far as bank feeds use them.
namespace VALNEVIK.Huxley.ValidationFramework
{
    public enum ValidationCodes
    {
        NoErrors = 0,
        NotNone,
        MissingMandatoryValue,
        ObjectDoesntExist,
        AccountIdRequired,
        TheSelectedDiscountDoesNotExist,
        JournalLineAlreadyReconciled,
        ValidationCodeBankFeedsMandatoryDateFieldMissing,
        ValidationCodeBankFeedsMandatoryAmountFieldMissing,
        ValidationCodeBankFeedsMandatoryIsCreditFieldMissing,
        ValidationCodeBankFeedsImportInvalidDate,
        ValidationCodeBankFeedsImportInvalidCharactersInDescription,
        ValidationCodeBankFeedsImportInvalidDescription,
        ValidationCodeBankFeedsImportInvalidAmount,
        ValidationCodeBankFeedsImportInvalidIsCredit,
        BankFeedNotExist,
        BankFeedsMergeFailed,
        BankFeedHasUnMatchedBankTransaction,
        BankFeedGlobalConnectorUsedByLocalRule,
        BankFeedsInstitutionNameRequired,
        BankFeedRuleInUse,
        BankFeedMatchRuleNotFound,
        BankFeedsEventIdNotExists,
        BankFeedsDateLocked,
        BankFeedsJournalLineIdRequired,
        BankFeedsJournalLineAlreadyCleared,
        BankFeedsTransactionNotFound,
        BankFeedsTransactionAmountMismatch
    }
}
