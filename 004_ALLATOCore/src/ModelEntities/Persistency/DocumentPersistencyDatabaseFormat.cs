namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// This class holds constants that are set upon/pertain to database format.
    /// </summary>
    class DocumentPersistencyDatabaseFormat
    {
        /// <summary>
        /// The project file database version. Can shift.
        /// </summary>
        public const int DATABASE_VERSION = 725;

        /// <summary>
        /// The project file compatible versions. Must not shift. 
        /// </summary>
        public const string DATABASE_COMPATIBILITY = "7.0.0 Mac / 7.0.0 Win";
    }
}
