/*
 * Turns comma-separated text into bank feed import transactions. The first line names the columns,
 * and Date, Amount and IsCredit must be among them. Each later line becomes a row that is
 * validated for date, description length, amount format and credit flag, then either parsed into a
 * transaction or has its error results collected. ToTransactions is a lazy iterator: valid rows
 * are yielded as the caller enumerates, and the collected errors are thrown together only after
 * the last row is reached. A caller that stops early never sees those errors. The parser and the
 * validator each expose a shared instance that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education;

/// <summary>
/// Holds one of two outcomes from TryParse: errors with no transaction, or a transaction with an
/// empty result list.
/// </summary>
public class ImportBankFeedParsedResult
{
    public IEnumerable<IValidationResult> ValidationResult { get; set; }

    public IBankFeedImportTransaction ParsedTransaction { get; set; }
}

internal class ImportBankFeedDataRowParser : IImportBankFeedDataRowParser
{
    private readonly IImportBankFeedDataRowValidator _validator;
    private static IImportBankFeedDataRowParser _instance;

    /// <summary>
    /// Used by Instance; it wires the parser to the shared validator. The internal constructor lets
    /// another validator be supplied.
    /// </summary>
    protected ImportBankFeedDataRowParser() : this(ImportBankFeedDataRowValidator.Instance)
    {
    }

    internal ImportBankFeedDataRowParser(IImportBankFeedDataRowValidator validator)
    {
        _validator = validator;
    }

    public static IImportBankFeedDataRowParser Instance => _instance ?? (_instance = new ImportBankFeedDataRowParser());

    /// <summary>
    /// Column names are the interface property names, so a header line such as
    /// "Date,Amount,Description,IsCredit" is expected.
    /// </summary>
    public static string DateField = nameof(IBankFeedImportTransaction.Date);
    public static string AmountField = nameof(IBankFeedImportTransaction.Amount);
    public static string DescriptionField = nameof(IBankFeedImportTransaction.Description);
    public static string IsCreditField = nameof(IBankFeedImportTransaction.IsCredit);

    public ImportBankFeedParsedResult TryParse(DataRow row)
    {
        // All four checks run on every row before filtering, so one row can yield several errors,
        // for example a bad date and a bad amount.
        IEnumerable<IValidationResult> validations = new List<IValidationResult>
        {
            _validator.ValidateDate(row),
            _validator.ValidateDescriptionLength(row),
            _validator.ValidateAmount(row),
            _validator.ValidateIsCredit(row)
        }.Where(v => v.Severity == Severity.Error).ToList();

        if (validations.Any())
        {
            return new ImportBankFeedParsedResult
            {
                ValidationResult = validations
            };
        }

        // Parsing uses the same culture-dependent Parse calls that the validators tried. Amount is
        // parsed from the untrimmed text, so "12.500" becomes 12.500m.
        return new ImportBankFeedParsedResult
        {
            ParsedTransaction = new BankFeedImportTransaction
            {
                Date = DateTime.Parse(row[DateField].ToString()),
                Amount = decimal.Parse(row[AmountField].ToString()),
                Description = GetDescription(row),
                IsCredit = bool.Parse(row[IsCreditField].ToString()),
            },
            ValidationResult = Enumerable.Empty<IValidationResult>()
        };
    }
    
    /// <summary>
    /// A missing Description column makes the description empty rather than an error, so the column
    /// is optional.
    /// </summary>
    internal static string GetDescription(DataRow row)
    {
        return row.Table.Columns.Contains(DescriptionField)
            ? row[DescriptionField].ToString()
            : string.Empty;
    }

    /// <summary>
    /// Nothing runs until enumeration starts. The table is built, and a missing mandatory column
    /// throws, on the first MoveNext, not when this method is called. Invalid rows are skipped, and
    /// their errors are thrown in one HuxleyValidationException after all valid rows have already
    /// been yielded.
    /// </summary>
    public IEnumerable<IBankFeedImportTransaction> ToTransactions(string content)
    {
        using (DataTable table = ToDataTable(content))
        {
            List<IValidationResult> errors = new List<IValidationResult>();

            foreach (DataRow row in table.Rows)
            {
                ImportBankFeedParsedResult parsedResult = TryParse(row);

                var rowErrors = parsedResult.ValidationResult.Where(v => v.Severity == Severity.Error).ToList();
                if (rowErrors.Any())
                {
                    errors.AddRange(rowErrors);
                    continue;
                }

                yield return parsedResult.ParsedTransaction;
            }
            
            if (errors.Any())
            {
                throw new HuxleyValidationException(errors);
            }
        }
    }

    /// <summary>
    /// Reading stops at the first empty line, so content that starts with a blank line gives a
    /// table with no columns. No mandatory-field check runs then, and no transactions are produced.
    /// Headers and fields are split on every comma with no quote handling or trimming.
    /// </summary>
    private DataTable ToDataTable(string content)
    {
        DataTable table = new DataTable();
        using (StringReader reader = new StringReader(content))
        {
            string line = reader.ReadLine();

            while (!string.IsNullOrEmpty(line))
            {
                if (table.Columns.Count == 0)
                {
                    foreach (var header in line.Split(','))
                    {
                        table.Columns.Add(header, typeof(string));
                    }
                    
                    // Runs once, right after the headers are added and before any data row is
                    // read.
                    _validator.ValidateMandatoryFields(table);

                    line = reader.ReadLine();
                    continue;
                }

                // Extra fields beyond the header count are dropped. A short line leaves its last
                // columns empty; for example "2024-01-01,10" under four headers fails the IsCredit
                // check.
                table.Rows.Add(line.Split(',').Take(table.Columns.Count).ToArray());
                line = reader.ReadLine();
            }

            reader.Close();
        }

        return table;
    }
}

internal class ImportBankFeedDataRowValidator : IImportBankFeedDataRowValidator
{
    private static IImportBankFeedDataRowValidator _instance;

    protected ImportBankFeedDataRowValidator()
    {
    }

    public static IImportBankFeedDataRowValidator Instance =>
        _instance ?? (_instance = new ImportBankFeedDataRowValidator());

    /// <summary>
    /// Missing-column codes are collected first so that one exception reports every absent
    /// mandatory column.
    /// </summary>
    public void ValidateMandatoryFields(DataTable table)
    {
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }

        List<IValidationResult> errors = new List<IValidationResult>();
        if (!table.Columns.Contains(ImportBankFeedDataRowParser.DateField))
        {
            errors.Add(new ValidationResult { Code = ValidationCodes.ValidationCodeBankFeedsMandatoryDateFieldMissing });
        }

        if (!table.Columns.Contains(ImportBankFeedDataRowParser.AmountField))
        {
            errors.Add(new ValidationResult { Code = ValidationCodes.ValidationCodeBankFeedsMandatoryAmountFieldMissing });
        }
        
        if (!table.Columns.Contains(ImportBankFeedDataRowParser.IsCreditField))
        {
            errors.Add(new ValidationResult { Code = ValidationCodes.ValidationCodeBankFeedsMandatoryIsCreditFieldMissing });
        }

        if (errors.Any())
        {
            throw new HuxleyValidationException(errors);
        }
    }

    /// <summary>
    /// Error results carry the whole row text as BusinessObject so the failing line can be
    /// identified; success returns NoErrors.
    /// </summary>
    public IValidationResult ValidateDate(DataRow row)
    {
        if (!DateTime.TryParse(row[ImportBankFeedDataRowParser.DateField].ToString(), out _))
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidDate
            };
        }

        return new ValidationResult { Code = ValidationCodes.NoErrors, Severity = Severity.Success };
    }

    public IValidationResult ValidateDescriptionCharacter(DataRow row)
    {
        var description = GetDescription(row);
        // Only letters, digits, spaces, '&' and '-' are allowed; "Rent #4" fails because of '#'.
        var invalidCharacterChecker = new System.Text.RegularExpressions.Regex("[^a-zA-Z 0-9&-]");
        if (invalidCharacterChecker.IsMatch(description))
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidCharactersInDescription
            };
        }

        return new ValidationResult { Code = ValidationCodes.NoErrors, Severity = Severity.Success };
    }

    private string GetDescription(DataRow row)
    {
        return row.Table.Columns.Contains(ImportBankFeedDataRowParser.DescriptionField)
            ? row[ImportBankFeedDataRowParser.DescriptionField].ToString()
            : string.Empty;
    }

    public IValidationResult ValidateDescriptionLength(DataRow row)
    {
        var description = GetDescription(row);
        // Exactly 40 characters passes, and a missing description counts as empty and passes.
        if (description.Length > 40)
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidDescription
            };
        }

        return new ValidationResult { Code = ValidationCodes.NoErrors, Severity = Severity.Success };
    }

    public IValidationResult ValidateAmount(DataRow row)
    {
        // Trailing zeros after a dot, and then the dot, are removed first so "12.500" becomes
        // "12.5" and passes the two-decimal check; "100" and "0" stay as they are.
        var amountText = row[ImportBankFeedDataRowParser.AmountField].ToString();
        var amountAsString = amountText.Contains('.') ? amountText.TrimEnd('0').TrimEnd('.') : amountText;
        if (!decimal.TryParse(amountAsString, out _))
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidAmount
            };
        }

        // This accepts up to 13 digits, optionally followed by a dot and at most two digits. There
        // is no sign or thousands separator, so "-5.00" (trimmed to "-5") and "1234.567" both
        // fail, while "12.500" passes as "12.5".
        var decimalPlaceChecker = new System.Text.RegularExpressions.Regex(@"^(\d{1,13}|\d{0,13}\.\d{0,2})$");
        if (!decimalPlaceChecker.IsMatch(amountAsString))
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidAmount
            };
        }

        return new ValidationResult { Code = ValidationCodes.NoErrors, Severity = Severity.Success };
    }

    public IValidationResult ValidateIsCredit(DataRow row)
    {
        // bool.TryParse accepts only "true" or "false", in any letter case; "1" or "yes" fail.
        if (!bool.TryParse(row[ImportBankFeedDataRowParser.IsCreditField].ToString(), out _))
        {
            return new ValidationResult
            {
                BusinessObject = RowData(row),
                Code = ValidationCodes.ValidationCodeBankFeedsImportInvalidIsCredit
            };
        }

        return new ValidationResult { Code = ValidationCodes.NoErrors, Severity = Severity.Success };
    }

    /// <summary>
    /// Joins every column value of the row with commas, in column order, so error results carry the
    /// original line.
    /// </summary>
    private string RowData(DataRow row)
    {
        return string.Join(",", row.Table.Columns.Cast<DataColumn>().Select(c => row[c]));
    }
}
