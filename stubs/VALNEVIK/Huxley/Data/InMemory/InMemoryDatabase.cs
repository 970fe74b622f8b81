// Stand-in for the company file's SQL Server database: one in-memory table a row type, ids assigned on insert.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VALNEVIK.Huxley.Data.InMemory
{
    /// <summary>
    /// Rows are copied in and out, so a row read from a table changes the table only when it is saved again,
    /// and a snapshot of the tables is a copy of their row references.
    /// </summary>
    public class InMemoryDatabase
    {
        private static readonly Func<object, object> Copy = (Func<object, object>)Delegate.CreateDelegate(
            typeof(Func<object, object>), typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));

        private Dictionary<Type, SortedDictionary<int, IRow>> _tables = new Dictionary<Type, SortedDictionary<int, IRow>>();
        private Dictionary<Type, int> _lastIds = new Dictionary<Type, int>();
        private int _scopeDepth;
        private bool _doomed;
        private Tuple<Dictionary<Type, SortedDictionary<int, IRow>>, Dictionary<Type, int>> _snapshot;

        public List<T> Rows<T>() where T : class, IRow
        {
            return Table(typeof(T)).Values.Select(row => (T)Copy(row)).ToList();
        }

        public T Find<T>(int id) where T : class, IRow
        {
            return Table(typeof(T)).TryGetValue(id, out var row) ? (T)Copy(row) : null;
        }

        /// <summary>
        /// Inserts a row whose RowId is 0 or less, giving it the table's next id, or replaces the row with its id.
        /// </summary>
        public void Save(IRow row)
        {
            var type = row.GetType();
            _lastIds.TryGetValue(type, out var lastId);
            if (row.RowId <= 0)
            {
                row.RowId = lastId + 1;
            }

            _lastIds[type] = Math.Max(lastId, row.RowId);

            Table(type)[row.RowId] = (IRow)Copy(row);
        }

        public void Delete<T>(int id) where T : class, IRow
        {
            Table(typeof(T)).Remove(id);
        }

        /// <summary>
        /// The outermost scope keeps the tables as they were; if any scope ends uncompleted, the outermost one
        /// puts them back when it ends.
        /// </summary>
        public void BeginScope()
        {
            if (_scopeDepth++ == 0)
            {
                _doomed = false;
                _snapshot = Tuple.Create(
                    _tables.ToDictionary(t => t.Key, t => new SortedDictionary<int, IRow>(t.Value)),
                    new Dictionary<Type, int>(_lastIds));
            }
        }

        public void EndScope(bool completed)
        {
            _doomed |= !completed;
            if (--_scopeDepth == 0 && _doomed)
            {
                _tables = _snapshot.Item1;
                _lastIds = _snapshot.Item2;
            }
        }

        private SortedDictionary<int, IRow> Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                _tables[type] = table = new SortedDictionary<int, IRow>();
            }

            return table;
        }
    }
}
