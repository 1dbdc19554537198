namespace ALLATO.Core.Interfaces {
   /// <summary>
   /// A method rather than a property, so a deleted barcode can be passed as null instead of an
   /// empty string.
   /// </summary>
   public interface IBarcodeSetter {
      /// <summary>
      ///   Sets the barcode value.
      ///   We didn't use it as a property because Dependecy Property is a string so it would be still a string (not null one) if the user would delete it
      /// </summary>
      /// <param name="argBarcode">The barcode.</param>
      void SetBarcodeValue(string argBarcode);
   }
}
