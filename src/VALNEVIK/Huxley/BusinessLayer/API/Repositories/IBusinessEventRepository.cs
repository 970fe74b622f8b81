/*
 * Declares the single lookup of business events by id, run inside a given unit of work.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.API.Repositories
{
    public interface IBusinessEventRepository
    {
        IEnumerable<ISAPIBusinessEvent> GetBusinessEventsByIds(UnitOfWork unitOfWork, int[] businessEventIds);
    }
}
