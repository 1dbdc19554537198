/*
 * Reports the current pointing-device kind and a per-pixel scale for a monitor position. The
 * device kind comes from WPF's current tablet device and is mapped through a static table. When no
 * tablet device is present, a mouse is assumed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Windows;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Input
{
    public class DeviceInfo
    {
        [NotNull]
        public static readonly Dictionary<TabletDeviceType, DeviceType> s_tabletDeviceType2DeviceTypeEnumMap = new Dictionary<TabletDeviceType, DeviceType>()
        {
            [TabletDeviceType.Stylus] = DeviceType.Stylus,
            [TabletDeviceType.Touch]  = DeviceType.Touch
        };

        // ReSharper disable once UnusedMember.Global
        public enum DeviceType
        {
            Unknown        = 0,
            Mouse          = 1,
            Stylus         = 2,
            Touch          = 3,
        }

        public static (DeviceType DeviceType, string Name) ExtractPointingDeviceInformation()
        {
            DeviceType deviceType;
            string     name       = "";

            var        tabletDevice = Tablet.CurrentTabletDevice;

            if (tabletDevice is not null)
            {
                if (s_tabletDeviceType2DeviceTypeEnumMap.TryGetValue(tabletDevice.Type, out deviceType) == false)
                {
                    deviceType = DeviceType.Unknown;
                }
                // Whitespace-only names are dropped, so the name stays empty unless the device
                // reports a real one. The mouse case also returns an empty name.
                if (string.IsNullOrWhiteSpace(tabletDevice.Name) == false)
                {
                    name = tabletDevice.Name;
                }
            }
            else
            {
                deviceType = DeviceType.Mouse;
            }

            return (deviceType, name);
        }

        public static SizeF GetMonitorResolutionFactor(int argX, int argY)
        {
            var monitorResolution = Win32Monitor.GetMonitorResolution(argX, argY);

            // Inverts each dimension, so a width of 2 gives 0.5. A zero dimension gives float
            // infinity rather than an exception.
            return new SizeF(1f / monitorResolution.Width, 1f / monitorResolution.Height);
        }
    }
}
