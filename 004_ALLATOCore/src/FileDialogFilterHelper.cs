using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public class FileDialogFilterHelper
	{
		/// <summary>
		/// Creates valid filter string for file dialog
		/// </summary>
		/// <example>
		/// FilterString method produces following string ["Image Files|*.jpg;*.png;*.tif"].
		/// Such strings might be used to set Filter value for dialog objects.
		/// </example>
		public static String BuildFilterString([NotNull] String argHeader, [NotNull]IReadOnlyList<String> argListOfElements)
		{
			if (argListOfElements.Count == 0 || String.IsNullOrWhiteSpace(argHeader))
			{
				return String.Empty;
			}

			var header = argHeader + "|";

			StringBuilder sb = new StringBuilder();
			for (var i = 0; i < argListOfElements.Count; i++)
			{
				// Example : "*.jpg"
				sb.Append('*');
				sb.Append(argListOfElements[i]);
				// Separator only between elements, so no trailing ';'.
				if (i != argListOfElements.Count - 1)
				{
					sb.Append(';');
				}
			}

			return header + sb;
		}
	}
}
