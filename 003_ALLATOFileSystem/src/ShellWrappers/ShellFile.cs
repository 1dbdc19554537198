namespace ALLATO.FileSystem.ShellWrappers
{
	/// <summary>
	/// Represents a shell item which is a file.
	/// </summary>
	internal class ShellFile : ShellItem
	{
		internal ShellFile(Pidl pidl)
			: base(pidl)
		{
		}

		/// <summary>
		/// Creates a new ShellFile wrapping an existing ShellItem.
		/// </summary>
		internal ShellFile(ShellItemUnknown itemUnknown)
			: base(itemUnknown)
		{
		}

		/// <summary>
		/// Like ShellDirectory, the file flags are always requested and masked off again; an item
		/// that is not a file fails with no attributes.
		/// </summary>
		internal override bool GetAttributes(SFGAO attributesMask, out SFGAO presentAttributes)
		{
			SFGAO actualMask = attributesMask | FileAttributesCondition;
			if (base.GetAttributes(actualMask, out presentAttributes) == false)
				return false;

			if (IsSimple == false)
				if (IsFile(presentAttributes) == false)
				{
					presentAttributes = default(SFGAO);
					return false;
				}

			presentAttributes = presentAttributes & attributesMask;

			return true;
		}
	}
}
