/*
 * Four standard locations; each Path name aliases the same value.
 */
namespace ALLATO.Core.Interfaces {
   public enum StandardLocationType {
      Capture, Selects, Output, Trash,
      CapturePath = Capture, SelectsPath = Selects, OutputPath = Output, TrashPath = Trash
   }
}
