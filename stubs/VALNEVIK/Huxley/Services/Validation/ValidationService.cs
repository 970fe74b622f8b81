// Stand-in for the host's base of services that validate with the validators registered for an entity.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Validation
{
    public abstract class ValidationService : Service
    {
        protected ValidationService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        /// <summary>
        /// What every registered service that is an IValidator says of the entity; a validator that does not know
        /// the entity's type says nothing.
        /// </summary>
        public IEnumerable<IValidationResult> ValidateAggregate(object entity)
        {
            return VALNEVIK.Huxley.API.Core.Application.RegisteredTypes()
                .Where(type => typeof(IValidator).IsAssignableFrom(type))
                .Select(type => (IValidator)Activator.CreateInstance(type, CompanyFile))
                .SelectMany(validator => validator.Validate(entity) ?? Enumerable.Empty<IValidationResult>())
                .ToList();
        }
    }
}
