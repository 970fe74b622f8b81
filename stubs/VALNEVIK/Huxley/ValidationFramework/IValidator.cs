// Stand-in for the host's validator contract: a service that validates entities of the types it knows.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ValidationFramework
{
    public interface IValidator
    {
        IEnumerable<IValidationResult> Validate(object entity);
        IEnumerable<IValidationResult> Validate(object entity, string propertyName);
        IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames);
        IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type type);
    }
}
