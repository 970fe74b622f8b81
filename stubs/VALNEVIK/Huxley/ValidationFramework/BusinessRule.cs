// Stand-in for the host's description of business rules.
using System;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ValidationFramework
{
    public interface IBusinessRule
    {
    }

    public interface IBusinessRuleDescriptor
    {
    }

    public enum CommonBusinessRules
    {
        StringMaxLength
    }

    public class BusinessRule : IBusinessRule
    {
        public BusinessRule(CommonBusinessRules rule, Severity severity, string propertyName, string message)
        {
            Rule = rule;
            Severity = severity;
            PropertyName = propertyName;
            Message = message;
        }

        public CommonBusinessRules Rule { get; }
        public Severity Severity { get; }
        public string PropertyName { get; }
        public string Message { get; }
    }

    public class BusinessRuleDescriptor : IBusinessRuleDescriptor
    {
        public BusinessRuleDescriptor(Type type, IBusinessRule rule)
        {
            Type = type;
            Rule = rule;
        }

        public Type Type { get; }
        public IBusinessRule Rule { get; }
    }
}
