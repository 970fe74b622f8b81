using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.API.Services.BankFeeds.BankFeedConstants
{
    /// <summary>
    /// Bank feed validation codes, numbered as the validation codes they stand for.
    /// </summary>
    public enum EnumValCodesBank
    {
        JournalLineId = ValidationCodes.BankFeedsJournalLineIdRequired,
        AlreadyReconciled = ValidationCodes.JournalLineAlreadyReconciled,
        JournalAlreadyCleared = ValidationCodes.BankFeedsJournalLineAlreadyCleared,
        BfrBankFeedTransactionNotFound = ValidationCodes.BankFeedsTransactionNotFound,
        BfrBankFeedTransactionAmountMismatch = ValidationCodes.BankFeedsTransactionAmountMismatch
    }
}
