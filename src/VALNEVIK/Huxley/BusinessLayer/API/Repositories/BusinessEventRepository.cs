/*
 * Reads business events by id from the unit of work's database. Each match becomes a BusinessEvent
 * that holds only its Id and, as BusinessEventType, its EventOfType. The list is built at once,
 * ids with no row are skipped, and a repeated id still yields one event per row.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.API.Repositories
{
    /// <summary>
    /// The host's repository of business events, read from their headers.
    /// </summary>
    [RegisterProfiledType(typeof(ISAPIBusinessEvent))]
    public class BusinessEventRepository : IBusinessEventRepository
    {
        public IEnumerable<ISAPIBusinessEvent> GetBusinessEventsByIds(UnitOfWork unitOfWork, int[] businessEventIds)
        {
            return unitOfWork.Database.Rows<BusinessEventEntity>()
                .Where(businessEvent => businessEventIds.Contains(businessEvent.Id))
                .Select(businessEvent => new BusinessEvent { Id = businessEvent.Id, BusinessEventType = businessEvent.EventOfType })
                .ToList();
        }
    }
}
