namespace GARTARO.DataCore
{
	/// <summary>
	/// Receives the progress the database engine reports while it works.
	/// </summary>
	public interface IDataCoreLibProgressEventHandler
	{
		void OnProgress(string argMessage, double argProgress, EnumProgressSource argSource);
	}
}
