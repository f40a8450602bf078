// Stand-in for DbLinq's DbLinq.Data.Linq.Table<TEntity>: one table of the SQLite file. Enumerating
// or querying it reads the table's rows from the file; InsertOnSubmit and DeleteOnSubmit queue
// changes that DataContext.SubmitChanges writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;

namespace DbLinq.Data.Linq
{
    public sealed class Table<TEntity> : IOrderedQueryable<TEntity>, ITableInternal where TEntity : class
    {
        private readonly DataContext _context;
        private readonly EntityMapping _mapping = new EntityMapping(typeof(TEntity));
        private readonly Dictionary<object, TEntity> _identity = new Dictionary<object, TEntity>();
        private readonly Dictionary<TEntity, object[]> _tracked = new Dictionary<TEntity, object[]>(new ReferenceComparer());

        internal Table(DataContext context)
        {
            _context = context;
        }

        public void InsertOnSubmit(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            _context.QueueInsert(this, entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (_mapping.PrimaryKey == null)
                throw new InvalidOperationException(string.Format("Can't delete from {0}: it has no primary key.", _mapping.TableName));
            _context.QueueDelete(this, entity);
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return Expression.Constant(this); }
        }

        public IQueryProvider Provider
        {
            get { return new TableQueryProvider(); }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return Load().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Reads every row of the table; a row already tracked gives the tracked object.</summary>
        internal List<TEntity> Load()
        {
            var rows = new List<TEntity>();
            var select = new StringBuilder("SELECT ");
            for (int i = 0; i < _mapping.Columns.Count; i++)
            {
                // "+column" hands back the stored value itself rather than the provider's reading of
                // the declared type, so FromDb can be lenient about text in typed columns.
                string name = _mapping.Columns[i].Name;
                select.Append(i == 0 ? "" : ", ").Append('+').Append(name).Append(" AS ").Append(name);
            }
            select.Append(" FROM ").Append(_mapping.TableName);
            _context.Using(connection =>
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = select.ToString();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            TEntity entity = null;
                            ColumnMapping key = _mapping.PrimaryKey;
                            if (key != null)
                                _identity.TryGetValue(EntityMapping.FromDb(reader.GetValue(_mapping.Columns.IndexOf(key)), key.Type) ?? DBNull.Value, out entity);
                            if (entity == null)
                            {
                                entity = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
                                for (int i = 0; i < _mapping.Columns.Count; i++)
                                    _mapping.Columns[i].Set(entity, EntityMapping.FromDb(reader.GetValue(i), _mapping.Columns[i].Type));
                                ((ITableInternal)this).Attach(entity);
                            }
                            rows.Add(entity);
                        }
                    }
                }
            });
            return rows;
        }

        void ITableInternal.Insert(IDbConnection connection, IDbTransaction transaction, object entity)
        {
            var names = new List<string>();
            var values = new List<object>();
            foreach (ColumnMapping column in _mapping.Columns)
            {
                if (column.IsDbGenerated)
                    continue;
                names.Add(column.Name);
                values.Add(column.Get(entity));
            }
            var parameters = new string[names.Count];
            for (int i = 0; i < parameters.Length; i++)
                parameters[i] = "@p" + i;
            Execute(connection, transaction, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _mapping.TableName,
                                                           string.Join(", ", names), string.Join(", ", parameters)), values);
            ColumnMapping key = _mapping.PrimaryKey;
            if (key != null && key.IsDbGenerated)
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT last_insert_rowid()";
                    key.Set(entity, EntityMapping.FromDb(command.ExecuteScalar(), key.Type));
                }
            }
        }

        /// <summary>Writes back each tracked row whose members differ from what was read or written.</summary>
        IList<object> ITableInternal.Update(IDbConnection connection, IDbTransaction transaction)
        {
            var changed = new List<object>();
            foreach (KeyValuePair<TEntity, object[]> tracked in _tracked)
            {
                var sets = new List<string>();
                var values = new List<object>();
                for (int i = 0; i < _mapping.Columns.Count; i++)
                {
                    object current = _mapping.Columns[i].Get(tracked.Key);
                    if (!Equals(current, tracked.Value[i]))
                    {
                        sets.Add(string.Format("{0} = @p{1}", _mapping.Columns[i].Name, values.Count));
                        values.Add(current);
                    }
                }
                if (sets.Count == 0)
                    continue;
                int keyIndex = _mapping.Columns.IndexOf(_mapping.PrimaryKey);
                values.Add(tracked.Value[keyIndex]);
                Execute(connection, transaction, string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", _mapping.TableName,
                                                               string.Join(", ", sets), _mapping.PrimaryKey.Name, values.Count - 1), values);
                changed.Add(tracked.Key);
            }
            return changed;
        }

        void ITableInternal.Delete(IDbConnection connection, IDbTransaction transaction, object entity)
        {
            Execute(connection, transaction, string.Format("DELETE FROM {0} WHERE {1} = @p0", _mapping.TableName, _mapping.PrimaryKey.Name),
                    new List<object> { _mapping.PrimaryKey.Get(entity) });
        }

        /// <summary>Tracks the entity as the file now holds it (rows of tables without a primary key are not tracked).</summary>
        void ITableInternal.Attach(object entity)
        {
            if (_mapping.PrimaryKey == null)
                return;
            var snapshot = new object[_mapping.Columns.Count];
            for (int i = 0; i < snapshot.Length; i++)
                snapshot[i] = _mapping.Columns[i].Get(entity);
            _identity[_mapping.PrimaryKey.Get(entity) ?? DBNull.Value] = (TEntity)entity;
            _tracked[(TEntity)entity] = snapshot;
        }

        void ITableInternal.Detach(object entity)
        {
            object[] snapshot;
            if (_tracked.TryGetValue((TEntity)entity, out snapshot))
            {
                _identity.Remove(snapshot[_mapping.Columns.IndexOf(_mapping.PrimaryKey)] ?? DBNull.Value);
                _tracked.Remove((TEntity)entity);
            }
        }

        private static void Execute(IDbConnection connection, IDbTransaction transaction, string sql, IList<object> values)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                for (int i = 0; i < values.Count; i++)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = EntityMapping.ToDb(values[i]);
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<TEntity>
        {
            public bool Equals(TEntity x, TEntity y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(TEntity obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
