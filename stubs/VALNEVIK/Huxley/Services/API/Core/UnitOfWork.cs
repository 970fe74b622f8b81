// Stand-in for the host's unit of work over the company file's database.
using System;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public class UnitOfWork : IDisposable
    {
        public UnitOfWork(InMemoryDatabase database)
        {
            Database = database;
        }

        public InMemoryDatabase Database { get; }

        public void Dispose()
        {
        }
    }
}
