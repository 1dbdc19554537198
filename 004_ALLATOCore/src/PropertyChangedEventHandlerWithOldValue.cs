/*
 * Change callback carrying the property name and both old and new values, untyped.
 */
namespace ALLATO.Core {
   public delegate void PropertyChangedEventHandlerWithOldValue(object argSender, string argPropertyName, object argOldValue, object argNewValue);
}
