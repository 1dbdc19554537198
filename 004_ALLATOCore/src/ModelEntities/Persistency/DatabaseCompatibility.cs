namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// A class that holds all Database Compatibility information
	/// </summary>
	public class DatabaseCompatibility
	{
		#region Constants

		/// <summary>
		/// The database compatibility for a session.
		/// </summary>
		public const string DATABASE_COMPATIBILITY = "10.0.0 Mac / 10.0.0 Win";

		#endregion
	}
}
