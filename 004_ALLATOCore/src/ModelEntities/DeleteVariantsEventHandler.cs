namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// Declares the handler signature for events that delete variants.
	/// </summary>
	public delegate void DeleteVariantsEventHandler(object Sender, DeleteVariantsEventArgs e);
}
