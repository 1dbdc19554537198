namespace ALLATO.Core {
   /// <summary>
   /// Property names of an image's metadata, as the search reads them.
   /// </summary>
   public static class PropertiesIImage {
      /// <summary>
      /// The camera and exposure (EXIF) fields of the image metadata that a search for any text
      /// looks through.
      /// </summary>
      public static readonly string[] EXIFProperties =
      {
         "IB_S_CAMERA_MAKE", "IB_S_CAMERA_MODEL", "IB_S_CAMERA_SERIAL", "IB_S_CAMERA_OWNER", "IB_S_CAMERA_LENS",
         "IB_S_EXP_SHUTTERSPEED", "IB_S_EXP_APERTURE", "IB_S_EXP_EXPOSURECOMPENSATION", "IB_S_EXP_FOCALLENGTH",
         "IB_S_EXP_WHITEBALANCE", "IB_S_EXP_DATE", "IB_S_EXP_ISO", "IB_S_EXP_FLASHMODE", "IB_S_EXP_FLASHCOMPENSATION",
         "IB_S_EXP_EXPOSUREPROG", "IB_S_EXP_EXPOSUREMODE", "IB_S_EXP_METERINGMODE", "IB_S_EXP_DRIVEMODE",
         "IB_S_EXP_COLORSPACE", "IB_S_EXP_DIMENSIONS", "IB_S_EXP_FORMAT"
      };
   }
}
