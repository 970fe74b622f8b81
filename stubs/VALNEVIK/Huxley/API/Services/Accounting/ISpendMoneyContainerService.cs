// Stand-in for the accounting engine's spend money container service.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ISpendMoneyContainerService
    {
        void ProcessContainer(SpendMoneyContainer container, out int? updatedId, out string eventId, out Guid? uid, out IEnumerable<IValidationResult> validationResults);
        void ProcessContainer(SpendMoneyContainer container, ref int? businessEventId, ref string eventIdentifier, ref Guid? eventHash, ref Guid eventKey);
    }
}
