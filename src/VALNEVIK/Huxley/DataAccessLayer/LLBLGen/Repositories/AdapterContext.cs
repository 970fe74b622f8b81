/*
 * Gives repositories read access to an in-memory database and a queue of writes. Fetch reads the
 * database at once, so a queued write is not visible until Commit runs the queue in the order
 * given and then empties it. Dispose drops any writes that were never committed.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories
{
    public class AdapterContext : IAdapterContext
    {
        private readonly InMemoryDatabase _database;
        private readonly List<Action<InMemoryDatabase>> _writes = new List<Action<InMemoryDatabase>>();

        public AdapterContext(InMemoryDatabase database)
        {
            _database = database;
        }

        public List<T> Fetch<T>() where T : class, IRow
        {
            return _database.Rows<T>();
        }

        public void Write(Action<InMemoryDatabase> write)
        {
            _writes.Add(write);
        }

        public void Commit()
        {
            _writes.ForEach(write => write(_database));
            _writes.Clear();
        }

        public void Dispose()
        {
            _writes.Clear();
        }
    }
}
