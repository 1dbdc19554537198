namespace ALLATO.Common
{
    /// <summary>
    /// Class containing all BriviVel AMUIDs strings
    /// </summary>
    public static class BriviVelAMUID
    {
        /// <summary>
        /// Application user model ID, returned as a fixed literal.
        /// </summary>
        public static string BriviVelMainMenuShortcutAppID { get { return "Ixdevik.BriviVel"; } }
    }
}
