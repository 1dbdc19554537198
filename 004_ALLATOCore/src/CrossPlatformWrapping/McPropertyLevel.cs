/*
 * Maps one level color onto four float entries of a layer dictionary: a combined channel plus R, G
 * and B, each under the key given to the constructor. Reading is all-or-nothing, writing sets all
 * four keys, the set test needs every key in m_propertyEnumNames, and reset unsets each of them.
 */
using ALLATO.Common;
namespace ALLATO.Core.CrossPlatformWrapping
{
   using System.Collections.Generic;
   using System.Linq;
   using GARTARO.ModelCoreWrapper;
   using GARTARO.ResharperAnnotations;

   class McPropertyLevel : McProperty
   {
      readonly int m_keyRgb;
      readonly int m_keyR;
      readonly int m_keyB;
      readonly int m_keyG;

      public McPropertyLevel(int argPropertyEnumRgb, int argPropertyEnumR, int argPropertyEnumG, int argPropertyEnumB)
         : base(new[] { argPropertyEnumRgb, argPropertyEnumR, argPropertyEnumG, argPropertyEnumB })
      {
         m_keyRgb = argPropertyEnumRgb;
         m_keyR = argPropertyEnumR;
         m_keyG = argPropertyEnumG;
         m_keyB = argPropertyEnumB;
      }

      public override bool TryGetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
      {
         // Whenever false is returned, argValue still holds this default.
         argValue = default(ColorXRGB);
         float rgb;
         // The first missing key returns false at once, so later channels are never read.
         if (!argLayer.TryGetFloat(m_keyRgb, out rgb))
         {
            rgb = 0.0f;
            return false;
         }

         float r;
         if (!argLayer.TryGetFloat(m_keyR, out r))
         {
            r = 0.0f;
            return false;
         }

         float g;
         if (!argLayer.TryGetFloat(m_keyG, out g))
         {
            g = 0.0f;
            return false;
         }

         float b;
         if (!argLayer.TryGetFloat(m_keyB, out b))
         {
            b = 0.0f;
            return false;
         }

         // The argument order (X, R, G, B) matches the keys SetValue writes, so a write followed
         // by a read keeps each channel in place.
         argValue = new ColorXRGB(rgb, r, g, b);
         return true;
      }

      public override void SetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
      {
         // The cast throws if argValue is not a ColorXRGB.
         ColorXRGB xrgb = (ColorXRGB)argValue;
         var rgb = xrgb.X;
         var r = xrgb.R;
         var g = xrgb.G;
         var b = xrgb.B;
         argLayer.SetFloat(m_keyRgb, rgb);
         argLayer.SetFloat(m_keyR, r);
         argLayer.SetFloat(m_keyG, g);
         argLayer.SetFloat(m_keyB, b);
      }

      public override bool IsPropertySet([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer)
      {
         // One unset key makes this false, which agrees with TryGetValue failing on any missing
         // channel.
         return m_propertyEnumNames.All(argMcLayer.IsPropertySet);
      }

      public override void ResetProperty([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer)
      {
         foreach (var enumName in m_propertyEnumNames)
         {
            argMcLayer.UnSet(enumName);
         }
      }
   }
}
