namespace ALLATO.Common.DestinationNaming
{
    /// <summary>
    /// Represents the kind of validation applied to a naming input.
    /// </summary>
    public enum InputValidation
    {
        /// <summary>
        /// None is 0, the default, so an unset field applies no validation.
        /// </summary>
        None = 0,
        Filename = 1,
        Path = 2,
    }
}
