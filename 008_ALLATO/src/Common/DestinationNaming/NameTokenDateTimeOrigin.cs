namespace ALLATO.Common.DestinationNaming
{
    /// <summary>
    /// Represents the origin of the date and time used by a naming token.
    /// </summary>
    public enum NameTokenDateTimeOrigin
    {
        /// <summary>
        /// Current is 0, so an unset field uses the current date and time.
        /// </summary>
        Current = 0,
        Image = 1,
        Import = 2,
        Export = 3,
    }
}
