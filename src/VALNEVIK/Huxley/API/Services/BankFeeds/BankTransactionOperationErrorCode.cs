/*
 * Operation error codes numbered from 1 in order, so UnknownValidationError is 1 and
 * CashTransactionWrongTaxCode is 7.
 */
namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public enum BankTransactionOperationErrorCode
    {
        UnknownValidationError = 1,
        NotImplemented,
        MatchedBusinessEventNotFound,
        TaxCodeNotFound,
        TaxCodeNotValidType,
        LinkedSpendMoneyIdNotExist,
        CashTransactionWrongTaxCode
    }
}
