// Stand-in for DbLinq's DbLinq.Data.Linq.DataContext over SQLite (System.Data.SQLite connection).
// Tables are mapped by the System.Data.Linq.Mapping attributes ([Table], [Column]) on the entities.
// Queries read the table's rows from the file and answer with LINQ to Objects; rows read or
// inserted are tracked by primary key, so a row read twice is the same object and a changed
// tracked object is written back on SubmitChanges, like LINQ to SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly Dictionary<Type, ITableInternal> _tables = new Dictionary<Type, ITableInternal>();
        private readonly List<KeyValuePair<ITableInternal, object>> _inserts = new List<KeyValuePair<ITableInternal, object>>();
        private readonly List<KeyValuePair<ITableInternal, object>> _deletes = new List<KeyValuePair<ITableInternal, object>>();
        private IDbConnection _connection;

        public DataContext(IDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            _connection = connection;
        }

        public DataContext(IDbConnection connection, IVendor vendor)
            : this(connection)
        {
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            ITableInternal table;
            if (!_tables.TryGetValue(typeof(TEntity), out table))
            {
                table = new Table<TEntity>(this);
                _tables.Add(typeof(TEntity), table);
            }
            return (Table<TEntity>)table;
        }

        public void SubmitChanges()
        {
            SubmitChanges(ConflictMode.FailOnFirstConflict);
        }

        /// <summary>
        /// Writes pending inserts, then changed tracked rows, then pending deletes, in one
        /// transaction. Rows are matched by primary key only, so no conflict can arise and both
        /// conflict modes behave alike. On error nothing is written and the changes stay pending.
        /// </summary>
        public void SubmitChanges(ConflictMode failureMode)
        {
            if (_connection == null)
                throw new ObjectDisposedException("DataContext");
            Using(connection =>
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    foreach (var insert in _inserts)
                        insert.Key.Insert(connection, transaction, insert.Value);
                    var updated = new List<KeyValuePair<ITableInternal, object>>();
                    foreach (ITableInternal table in _tables.Values)
                        foreach (object entity in table.Update(connection, transaction))
                            updated.Add(new KeyValuePair<ITableInternal, object>(table, entity));
                    foreach (var delete in _deletes)
                        delete.Key.Delete(connection, transaction, delete.Value);
                    transaction.Commit();

                    foreach (var insert in _inserts)
                        insert.Key.Attach(insert.Value);
                    foreach (var update in updated)
                        update.Key.Attach(update.Value);
                    foreach (var delete in _deletes)
                        delete.Key.Detach(delete.Value);
                    _inserts.Clear();
                    _deletes.Clear();
                }
            });
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        internal void QueueInsert(ITableInternal table, object entity)
        {
            _inserts.Add(new KeyValuePair<ITableInternal, object>(table, entity));
        }

        internal void QueueDelete(ITableInternal table, object entity)
        {
            _deletes.Add(new KeyValuePair<ITableInternal, object>(table, entity));
        }

        /// <summary>Runs the action on the open connection, opening and closing it when it was closed.</summary>
        internal void Using(Action<IDbConnection> action)
        {
            if (_connection == null)
                throw new ObjectDisposedException("DataContext");
            bool open = _connection.State != ConnectionState.Open;
            if (open)
                _connection.Open();
            try
            {
                action(_connection);
            }
            finally
            {
                if (open)
                    _connection.Close();
            }
        }
    }
}
