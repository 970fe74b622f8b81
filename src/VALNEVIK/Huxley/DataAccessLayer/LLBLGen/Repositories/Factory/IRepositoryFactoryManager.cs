/*
 * Declares the contract for producing data-access repositories by requested type and for opening
 * an adapter context over a company file connection.
 */
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory
{
    public interface IRepositoryFactoryManager
    {
        T CreateRepository<T>();

        IAdapterContext CreateAdapterContext(CompanyFileConnection connection);
    }
}
