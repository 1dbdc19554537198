/*
 * Outcome codes for adding images: Ok, or a refusal for trashed images.
 */
namespace ALLATO.Core.Interfaces {
   public enum AddImagesError {
      Ok,
      CantAddTrashedImagesToAlbumInSession
   }
}
