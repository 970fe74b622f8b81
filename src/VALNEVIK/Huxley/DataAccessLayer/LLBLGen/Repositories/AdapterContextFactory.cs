/*
 * Builds an adapter context over the database held by a company file connection.
 */
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories
{
    public static class AdapterContextFactory
    {
        public static IAdapterContext CreateAdapterContext(CompanyFileConnection connection)
        {
            return new AdapterContext(connection.Database);
        }
    }
}
