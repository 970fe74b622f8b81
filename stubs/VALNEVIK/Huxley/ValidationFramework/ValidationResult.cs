// Stand-in for the host's validation result; a result made without a severity is an error.
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ValidationFramework
{
    public class ValidationResult : IValidationResult
    {
        public ValidationResult()
        {
        }

        public ValidationResult(ValidationCodes code, Severity severity)
        {
            Code = code;
            Severity = severity;
        }

        public ValidationCodes Code { get; set; }
        public Severity Severity { get; set; } = Severity.Error;
        public object BusinessObject { get; set; }
        public string PropertyName { get; set; }
    }
}
