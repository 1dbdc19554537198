/*
 * Declares a single event of type PropertyChangedEventHandlerWithOldValue for implementers to
 * expose.
 */
namespace ALLATO.Core
{
  public interface INotifyPropertyChangedWithOldNewChangeNotification 
  {
    event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;
  }
}
