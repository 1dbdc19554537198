/*
 * Maps the camera orientation in orgValue to a localized label for each handled
 * EnumCameraOrientationMode case: AUTO and the 0, 90, 180 and 270 degree angles. stringValue is
 * only the fallback, used when orgValue is null or holds a member outside those five cases.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    using ALLATO.Common.Resources;
    using GARTARO.CaptureCore;

    /// <summary>
    /// Format with OpenCore.GetStringValueFor
    /// </summary>
    public class PropertyOrientationFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            string value = stringValue;
            if (orgValue != null) 
            {
                // This is an unboxing cast, so orgValue must hold an EnumCameraOrientationMode or
                // a value of its underlying type. Any other type throws, and nothing here catches
                // it.
                EnumCameraOrientationMode orientation = (EnumCameraOrientationMode)orgValue;
                switch(orientation) 
                {
                    case EnumCameraOrientationMode.AUTO:
                    {
                        value = I18N.ORIENTATION_AUTO;
                        break;
                    }
                    case EnumCameraOrientationMode.ANGLE_0:
                    {
                        value = I18N.ORIENTATION_0;
                        break;
                    }
                    case EnumCameraOrientationMode.ANGLE_90:
                    {
                        value = I18N.ORIENTATION_90;
                        break;
                    }
                    case EnumCameraOrientationMode.ANGLE_180:
                    {
                        value = I18N.ORIENTATION_180;
                        break;
                    }
                    case EnumCameraOrientationMode.ANGLE_270:
                    {
                        value = I18N.ORIENTATION_270;
                        break;
                    }
                }
            }
            return value;
        }
    }
}
