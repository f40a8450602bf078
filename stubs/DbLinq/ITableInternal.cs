// Part of the DbLinq stand-in: what DataContext.SubmitChanges asks of each table.
using System.Collections.Generic;
using System.Data;

namespace DbLinq.Data.Linq
{
    internal interface ITableInternal
    {
        void Insert(IDbConnection connection, IDbTransaction transaction, object entity);
        IList<object> Update(IDbConnection connection, IDbTransaction transaction);
        void Delete(IDbConnection connection, IDbTransaction transaction, object entity);
        void Attach(object entity);
        void Detach(object entity);
    }
}
