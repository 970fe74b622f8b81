using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Include extractor and util methods needed in bank feed matching.
    /// </summary>
    public static class MatchTransactionHelper
    {
        /// <summary>
        /// Matched anywhere inside a word, so "refunded" or "nonrefund" also count.
        /// </summary>
        private const string Refund = "refund";

        /// <summary>
        /// Splitting on these means "INV-123" stays one token, since '-' is not a delimiter, while
        /// "INV 123" or "INV:123" yields "123".
        /// </summary>
        private static readonly char[] DelimiterChars = { ' ', ',', '.', ':', '!', '?', ';', '/', '\t' };

        /// <summary>
        /// Compared against whole lower-cased tokens, so "transferring" or "tfrs" never match.
        /// </summary>
        private static List<string> TransferMoneyKeyWords = new List<string>() { "transfer", "tfr", "tfer" };

        /// <summary>
        /// Pad left and trim '0' 
        /// </summary>
        public static string PrepareInvoiceNumber(string invoiceNumber)
        {
            // Leading zeros are stripped before padding so "00042" and "042" both normalise to
            // "042"; "7" becomes "007" and "1234" stays "1234".
            string result = invoiceNumber.TrimStart('0');

            // An all-zero input trims to empty and pads to "000".
            if (result.Length < 3)
                result = result.PadLeft(3, '0');

            return result.ToLower();
        }

        /// <summary>
        /// Check whether all invoice numbers in the invoiceNumbers is macthed with the description.
        /// </summary>
        public static bool IsInvoiceNumberMatchedWithDescription(string description, List<string> invoiceNumbers)
        {
            string trimmedDescription = description?.Trim();
            if (invoiceNumbers.IsEmpty() || string.IsNullOrEmpty(trimmedDescription))
                return false;

            // Null or blank invoice numbers are dropped rather than failing the whole match.
            List<string> validInvoiceNumbers = invoiceNumbers.Select(invoiceNumber => invoiceNumber?.Trim()).Where(invoiceNumber => !string.IsNullOrEmpty(invoiceNumber)).ToList();
            if (validInvoiceNumbers.IsEmpty())
            {
                return false;
            }
            // Tokens shorter than three characters are ignored, so a bare "7" in the description
            // never matches invoice "007", although "007" does.
            List<string> potentialInvoiceNumbers = trimmedDescription.Split(DelimiterChars).Where(word => word.Length >= 3).Select(PrepareInvoiceNumber).ToList();

            // Every remaining invoice number must appear; one missing number makes the whole
            // result false.
            return validInvoiceNumbers.All(invoiceNumber => potentialInvoiceNumbers.Contains(PrepareInvoiceNumber(invoiceNumber)));
        }

        /// <summary>
        /// Get valid Name of Customer or Supplier which can be matched.
        /// </summary>
        public static string GetValidNameToMatch(List<string> allUniqueSurnames, bool isIndividual, string companyName, string surname, string firstName)
        {
            // Removes spaces only, not other whitespace, so names compare as "johnsmith"
            // regardless of spacing.
            Func<string, string> trimAndLowerCaseFunc = (name) => name?.Replace(" ", string.Empty).ToLower();

            if (!isIndividual)
                return trimAndLowerCaseFunc(companyName);

            // In case of individual customer ot supplier, either surname along or could be combination of first name and surname is considered for matching.
            if (allUniqueSurnames.Contains(surname))
                return trimAndLowerCaseFunc(surname);

            // A surname shared by several individuals is only used together with the first name;
            // with no first name the result is empty and IsNameMatched then returns false.
            return string.IsNullOrWhiteSpace(firstName) ? string.Empty : trimAndLowerCaseFunc(firstName + surname);
        }

        /// <summary>
        /// Check whether name is matching with the description.
        /// </summary>
        public static bool IsNameMatched(string description, string name)
        {
            // Substring match after removing spaces, so "J Smith Ltd" matches "jsmithltd" but also
            // any description containing those letters in a row.
            string filteredDescription = description?.Replace(" ", string.Empty).ToLower();
            string filteredName = name?.Replace(" ", string.Empty).ToLower();

            // Name cannot be less than three characters.
            return !string.IsNullOrEmpty(filteredDescription) && !string.IsNullOrEmpty(filteredName) && filteredName.Length >= 3 && filteredDescription.Contains(filteredName);
        }

        /// <summary>
        /// Check whether name is matching with the description.
        /// </summary>
        public static bool IsNameMatchedWithDescription(string description, List<string> allUniqueSurnames, bool isIndividual, string companyName, string surname, string firstName)
        {
            // Get valid Name
            string name = GetValidNameToMatch(allUniqueSurnames, isIndividual, companyName, surname, firstName);

            // Match name with description
            return IsNameMatched(description, name);
        }

        /// <summary>
        /// Retireve all unique surnames from list of contacts
        /// </summary>
        public static List<string> GetAllUniqueSurnames(IEnumerable<Domain.LLBLGen.EntityClasses.CardEntity> contacts)
        {
            //  Group individual contacts by same surname, filter surnames which has single contact only.
            return contacts
                .Where(c => c.IsIndividual)
                .GroupBy(card => card.Name, StringComparer.InvariantCultureIgnoreCase)   // It is very unlikely that there are two or more than 2 customers/vendors with same surname. so, instead of checking complete database for count once we have started matching, get all surnames only once and then maintain list locally.
                .Where(group => group.Count() == 1)
                .Select(group => group.Key).ToList();
        }

        /// <summary>
        /// Check whether description the description contains 'refund' as substring.
        /// The comparison ignores case.
        /// </summary>
        public static bool IsDescriptionContainsRefund(string description)
        {
            // Null, empty or whitespace-only descriptions are treated as no match.
            string trimmedDescription = description?.Trim();
            if (string.IsNullOrEmpty(trimmedDescription))
            {
                return false;
            }

            return trimmedDescription.Split(DelimiterChars).Any(word =>
                word.IndexOf(Refund, StringComparison.InvariantCultureIgnoreCase) >= 0);
        }

        /// <summary>
        /// Check whether description contains key words 'transfer', 'tfr' and 'tfer'.
        /// To remove false positive matches, description end user sees is used for matching.
        /// Perfect match(all words in search term is contained in the description) with 'transfer', 'tfr' and 'tfer'  will be matching with given rule (even there is case difference from rule to description.)
        /// For instance, key words 'transfer', 'TRANSFer' '"Transfer", 'tFR' and 'tFEr' should be connsidered as matching, any other keyword like 'transfering' and 'transferring' will not match. 
        /// </summary>
        public static bool IsDescriptionContainsTransferMoney(string description)
        {
            // Null, empty or whitespace-only descriptions are treated as no match.
            string trimmedDescription = description?.Trim();
            if (string.IsNullOrEmpty(trimmedDescription))
            {
                return false;
            }

            // Uses the current culture's ToLower, so case folding follows the thread culture.
            return trimmedDescription.Split(DelimiterChars).Any(word => TransferMoneyKeyWords.Contains(word.ToLower()));
        }
    }
}
