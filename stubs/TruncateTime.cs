// Part of the SQL Server stand-in: SQL Server truncates dates itself, SQLite doesn't. The EF6 SQLite provider
// emits TruncateTime(x) for DbFunctions.TruncateTime; this function gives the date at 00:00:00 in the stored text form.
using System;
using System.Data.SQLite;
using System.Globalization;

namespace Daten
{
    [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class TruncateTime : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] is DBNull ? args[0] : Convert.ToDateTime(args[0], CultureInfo.InvariantCulture).Date.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
