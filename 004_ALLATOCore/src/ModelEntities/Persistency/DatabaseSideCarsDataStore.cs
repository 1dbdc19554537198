namespace ALLATO.Core.ModelEntities.Persistency
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// The side cars (LCC and ICC profiles) a document's database holds, read once from its side car
	/// table so that they need not be read again for every image.
	/// </summary>
	public class DatabaseSideCarsDataStore
	{
		private DatabaseSideCarsDataStore(IReadOnlyList<SideCarEntry> argSideCars)
		{
			SideCars = argSideCars;
		}

		public IReadOnlyList<SideCarEntry> SideCars { get; }

		/// <summary>
		/// A store of the side cars argSideCarStore holds now.
		/// </summary>
		public static DatabaseSideCarsDataStore Create(ISideCarStore argSideCarStore)
		{
			return new DatabaseSideCarsDataStore(argSideCarStore.GetSidecars().ToList());
		}
	}
}
