/*
 * Registers ISIMAGEMOVIE, a one-argument scalar SQL function that reports whether the bit with
 * value 4 is set in an integer column.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.ModelEntities.Persistency
{
	[SQLiteFunction(Name = "ISIMAGEMOVIE", Arguments = 1, FuncType = FunctionType.Scalar)]
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Since the scalar functions we have are stateless it is safe to have this here for now.")]
	[SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
	[SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
	public class SqliteFunctionIsImageMovie : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			// A missing argument array, null or SQL NULL gives false.
			if (args == null || args[0] == null || args[0] is DBNull)
				return false;

			// E.g. 5 gives 5 & 4 = 4, so true; 3 gives 0, so false. A negative or non-numeric
			// value makes Convert.ToUInt32 throw.
			return (Convert.ToUInt32(args[0]) & 4) != 0;
        }
	}
}
