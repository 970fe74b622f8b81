/*
 * Contract for checking imported bank feed rows. The mandatory-field check covers a whole
 * DataTable and returns nothing, while the other five checks each take one DataRow and return a
 * validation result.
 */
using System.Data;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education
{
    public interface IImportBankFeedDataRowValidator
    {
        void ValidateMandatoryFields(DataTable table);
        IValidationResult ValidateDate(DataRow row);
        IValidationResult ValidateDescriptionCharacter(DataRow row);
        IValidationResult ValidateDescriptionLength(DataRow row);
        IValidationResult ValidateAmount(DataRow row);
        IValidationResult ValidateIsCredit(DataRow row);
    }
}
