/*
 * Declares ISIMAGEGEOTAGGED as a two-argument scalar SQL function through the attribute alone.
 */
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "ISIMAGEGEOTAGGED", Arguments = 2, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Since the scalar functions we have are stateless it is safe to have this here for now.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionisImageGeotagged : SQLiteFunction
    {
    }
}
