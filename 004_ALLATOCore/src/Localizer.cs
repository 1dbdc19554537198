/*
 * Supplies default, unlocalised text: property names pass through unchanged and action names are
 * fixed English strings. Current starts as this default and can be replaced, but setting it to
 * null throws.
 */
using System;
using System.Runtime.CompilerServices;

namespace ALLATO.Core {
	public class Localizer : ILocalizer {
		private static ILocalizer s_current = new Localizer();

		public static ILocalizer Current {
			get {
				return s_current;
			}
			set {
				if(value == null)
					throw new ArgumentNullException();
				s_current = value;
			}
		}

		public string GetValueName( string argPropertyName ) {
			return argPropertyName;
		}

		/// <summary>
		/// "Rating" becomes "Set Rating".
		/// </summary>
		public string GetSetValueActionName( string argPropertyName ) {
			return "Set " + argPropertyName;
		}

		public string ClearValuesActionName { get { return "Clear values"; } }
		public string SetValuesActionName { get { return "Set values"; } }
		public string GetChangeSelectionActionName { get { return "Change Selection"; } }

	}
}
