/*
 * Registers GETIMAGEDIMENSIONS, a two-argument scalar SQL function that joins its arguments into a
 * single "first x second" text.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "GETIMAGEDIMENSIONS", Arguments = 2, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Since the scalar functions we have are stateless it is safe to have this here for now.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionGetImageDimensions : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args == null || args.Length != 2)
                throw new ArgumentException("Argument is not what expected");

            // String concatenation renders each argument with ToString, e.g. 6000 and 4000 give
            // "6000 x 4000"; a DBNull argument renders as empty, so DBNull and 4000 give " x
            // 4000".
            return args[0] + " x " + args[1];
        }
    }
}
