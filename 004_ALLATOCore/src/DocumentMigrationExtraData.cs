/*
 * Wraps a dictionary of string keys to Single aspect-ratio values and keeps the constructor's
 * reference as given, with no checks.
 */
using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public class DocumentMigrationExtraData
	{
		[NotNull]
		public Dictionary<String, Single> AspectRatioDictionary { get; }

		public DocumentMigrationExtraData([NotNull] Dictionary<String, Single> argAspectRatioDictionary)
		{
			AspectRatioDictionary = argAspectRatioDictionary;
		}
	}
}
