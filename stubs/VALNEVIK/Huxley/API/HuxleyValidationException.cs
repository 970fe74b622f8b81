// Stand-in for the host's validation exception: it carries the failed validation results.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API
{
    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(IValidationResult validationResult) : this(new[] { validationResult })
        {
        }

        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults) : this(validationResults, "Validation failed")
        {
        }

        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults, string message) : base(message)
        {
            ValidationResults = validationResults.ToList();
        }

        public IList<IValidationResult> ValidationResults { get; }
    }
}
