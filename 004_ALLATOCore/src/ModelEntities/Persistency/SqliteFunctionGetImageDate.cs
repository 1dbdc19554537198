/*
 * Registers GETIMAGEDATE, a one-argument scalar SQL function whose result is whatever
 * PersistencyLayerCommandsBase.GetNullableDate makes of the raw column value.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "GETIMAGEDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionGetImageDate : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // A null argument array or any argument count other than one throws ArgumentException
            // instead of returning a value.
            if (args == null || args.Length != 1 )
                throw new ArgumentException("Argument is not what expected");

            return PersistencyLayerCommandsBase.GetNullableDate(args[0]);
        }
    }
}
