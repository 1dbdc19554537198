namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
   using System;

   /// <summary> Event gets emitted when Mask of CoreLocalAdjustmentsLayer changed. Mask define CoreLocalAdjustmentsLayer is enabled. It's a layer with filter.
   /// </summary>
   public class MaskEvent : EventArgs
   {
      /// <summary> Image of Mask changed
      /// </summary>
      public ICoreImage Img
      {
         // Only the constructor assigns the image, so a listener always sees the image handed in
         // when the event was raised.
         get;
         private set;
      }

      /// <summary> Create event args.
      /// </summary>
      /// <param name="img"> Image of Mask. typed with CoreImage, because it's platform independent. </param>
      public MaskEvent(ICoreImage img)
      {
         // The image is stored as passed, with no null check.
         this.Img = img;
      }
   }
}
