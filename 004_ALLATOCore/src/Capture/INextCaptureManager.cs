/*
 * Holds what the next capture will receive: styles, keywords and a model-core variant
 * representation, with property change notification. Styles are added, removed or set through a
 * StyleSetter action, and most of these calls take a flag that decides whether a style-changed
 * event is sent. Undo can be turned off and back on, and values are read by string key as any type
 * the caller asks for.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Keyword;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Capture
{
	public interface INextCaptureManager : INotifyPropertyChanged
	{
		/// <summary>
		/// argQuiet defaults to false, so callers that leave it out get the normal, non-quiet
		/// behaviour.
		/// </summary>
		void AddStyle(IStyle argStyle, bool argSendStyleChangedEvent, bool argQuiet = false);

		void Clear();

		void DisableUndo();

		void EnableUndo();

		IReadOnlyList<IKeyword> GetKeywords();

		McVariantManagedHandle GetMcVariantDeepCopy();

		IEnumerable<IStyle> GetStyles();

		T GetValue<T>(string argKey);

		void HandleSetStyleAction(StyleSetter.SetAction argAction, [NotNull] IStyle argStyle, bool argSendStyleChangedEvent);

		void RemoveStyle(IStyle argStyle, bool argSendStyleChangedEvent);

		void SetKeywords([NotNull] IReadOnlyList<IKeyword> argKeywords);

		void SetMcRepresentation(McVariantManagedHandle argVariantHandle, IEnumerable<string> argKeys, bool argStyleAddedOrRemoved);

		bool IsStyleApplied(IStyle argStyle);
	}
}
