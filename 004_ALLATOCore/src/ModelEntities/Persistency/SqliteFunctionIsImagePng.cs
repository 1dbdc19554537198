/*
 * Registers ISIMAGEPNG, a one-argument scalar SQL function that classifies the given file name
 * with ImageCoreImage.ProcessFileType and reports whether the result is the PNG type.
 */
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.ModelEntities.Persistency
{
    [SQLiteFunction(Name = "ISIMAGEPNG", Arguments = 1, FuncType = FunctionType.Scalar)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Since the scalar functions we have are stateless it is safe to have this here for now.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypeBaseTypesShouldBeComVisible",
     Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    [SuppressMessage("Microsoft.Interoperability", "CA1410:COMVisibleTypeShouldBeCreatable", Justification = "We don't need to expose an interface for our SQLite functions to the end user.")]
    public class SqliteFunctionIsImagePng : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // A missing argument array or a null first argument gives false without calling the
            // classifier.
            if ( args == null || args[0] == null )
                return false;

            // Only an exact FilteredFileTypes.Png result gives true; every other classification
            // gives false.
            return ImageCoreImage.ProcessFileType(args[0].ToString()) == FilteredFileTypes.Png;
        }
    }
}
