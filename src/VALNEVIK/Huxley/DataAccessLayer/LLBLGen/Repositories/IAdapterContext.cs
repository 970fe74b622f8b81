using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories
{
    /// <summary>
    /// A unit of work over the company file's database: reads see committed rows, writes are applied on Commit.
    /// </summary>
    public interface IAdapterContext : IDisposable
    {
        List<T> Fetch<T>() where T : class, IRow;

        void Write(Action<InMemoryDatabase> write);

        void Commit();
    }
}
