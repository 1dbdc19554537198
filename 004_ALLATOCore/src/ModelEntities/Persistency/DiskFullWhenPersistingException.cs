namespace ALLATO.Core.ModelEntities.Persistency
{
	using System;

	/// <summary>
	/// A exception for when the user's disk is full
	/// </summary>
	public class DiskFullWhenPersistingException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DiskFullWhenPersistingException"/> class.
		/// </summary>
		/// <param name="argInnerException">The argument inner exception.</param>
		public DiskFullWhenPersistingException(Exception argInnerException)
			: base("The disk is full", argInnerException)
		{
		}
	}
}
