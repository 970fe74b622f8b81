// Stand-in for the company file's database connection: it leads to the in-memory database.
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public class CompanyFileConnection : ISAPIConnection
    {
        public CompanyFileConnection(InMemoryDatabase database)
        {
            Database = database;
        }

        public InMemoryDatabase Database { get; }
    }
}
