namespace ALLATO.Core.LocalAdjustments.UndoSupport
{

   /// <summary>
   /// Implements Invert mask undo / redo
   /// </summary>
   class InvertMaskAction : GeometryAwareAction
   {
      readonly ICoreImage m_owningImage;
      readonly CoreLocalAdjustmentsLayer m_Layer;

      /// <summary>
      /// Creates an instance of undo abstraction with CoreImage and a CoreLocalAdjustmentsLayer.
      /// </summary>
      /// <param name="argOwningImage"> CoreImage to which CoreLocalAdjustmentsLayer belongs to. Not using argLayer.OwningImage, because transform does not reqest owningImage. </param>
      /// <param name="argLayer"> Invert mask will be applied to argLayer. </param>
      public InvertMaskAction(ICoreImage argOwningImage, CoreLocalAdjustmentsLayer argLayer)
         : base(argOwningImage)
      {
         m_owningImage = argOwningImage;
         m_Layer = argLayer;
      }

      public override void Do()
      {
         // When the owning image's dimensions changed since this action was created, the mask
         // would not match, so the step is skipped.
         if (IsDimensionChanged())
            return;
         // Inverting twice restores the mask, so Do and Undo make the same call.
         m_Layer.InvertNoUndo(m_owningImage);
      }

      public override void Undo()
      {
         // Same geometry check as Do, so undo leaves a resized image untouched.
         if (IsDimensionChanged())
            return;
         // A second inversion cancels the first one, which brings back the mask as it was before.
         m_Layer.InvertNoUndo(m_owningImage);
      }

      public override string Name { get { return I18N.INVERT_MASK; } }
   }
}
