/*
 * Registers GETIMAGEEXTENSION, a one-argument scalar SQL function that returns the upper-cased
 * extension of the path it is given.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Data.SQLite;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "GETIMAGEEXTENSION", Arguments = 1, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionGetImageExtension : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // A missing argument array or a null first argument gives SQL NULL.
            if (args == null || args[0] == null)
                return null;

            // The extension keeps its dot, e.g. "a.jpg" gives ".JPG"; a path without an extension
            // gives an empty string.
            var ext = Path.GetExtension(args[0].ToString());
            return ext?.ToUpperInvariant();
        }
    }
}
