/*
 * Registers ISIMAGECROPPED, a one-argument scalar SQL function that reports whether its argument
 * holds any value.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "ISIMAGECROPPED", Arguments = 1, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionIsImageCropped : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args == null || args[0] == null)
                return false;

            // SQL NULL arrives as DBNull and gives false; any other value, even an empty string,
            // gives true.
            return !(args[0] is DBNull);
        }
    }
}
