#region Using Directives

using System;

using GARTARO.ResharperAnnotations;

using ALLATO.Framework.Validation;

#endregion

namespace ALLATO.FileSystem.Validators
{
    /// <summary> Validates file names, as a specialized <see cref="IValidator{T}" />. </summary>
    public class FileNameValidator : IValidator<String>
    {
        /// <summary>Validates the supplied value.</summary>
        /// <param name="argFileName">The value to be validated.</param>
        public bool IsValid([CanBeNull] String argFileName)
        {
            // A null name is allowed here and is handed on to FileSystemUtilities to decide.
            return FileSystemUtilities.IsValidFileSystemPath(argFileName);
        }
    }
}
