// Stand-in for System.Data.OleDb.OleDbException: the error an Access source reports.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbException : DbException
    {
        public OleDbException(string message) : base(message)
        {
        }
    }
}
