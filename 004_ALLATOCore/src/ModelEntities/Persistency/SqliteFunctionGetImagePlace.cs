/*
 * Registers GETIMAGEPLACE, a four-argument scalar SQL function that joins its arguments into one
 * pipe-separated text.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "GETIMAGEPLACE", Arguments = 4, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Since the scalar functions we have are stateless it is safe to have this here for now.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionGetImagePlace : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // Any argument count other than four throws ArgumentException.
            if (args == null || args.Length != 4)
                throw new ArgumentException("Argument is not what expected");

            // Each argument is rendered with ToString and empty parts keep their separators, e.g.
            // "a", "b", DBNull and "d" give "a|b||d".
            return $"{args[0]}|{args[1]}|{args[2]}|{args[3]}";
        }
    }
}
