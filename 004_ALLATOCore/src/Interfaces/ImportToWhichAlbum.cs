/*
 * Choice of where imported items are filed; values skip 2: LastCapturesOnly is 3, and NewProject
 * is 7.
 */
namespace ALLATO.Core.Interfaces {
   public enum ImportToWhichAlbum {
      None, LastImportsOnly, LastCapturesOnly = 3, CaptureCollection, ExportCollection, SelectedAlbum, NewProject
   }
}
