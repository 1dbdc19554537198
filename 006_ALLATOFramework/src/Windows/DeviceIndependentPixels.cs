using System.Windows;
using System.Windows.Forms;
using ALLATO.Framework.Drawing;

namespace ALLATO.Framework.Windows
{
	/// <summary>Layout scaling of the monitor a control is shown on, relative to 96 dpi (1.25 means 120 dpi).</summary>
	public static class DeviceIndependentPixels
	{
		public static double DpiScalingFactorPerMonitor(FrameworkElement argElement)
		{
			var source = PresentationSource.FromVisual(argElement);
			return source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
		}

		public static double DpiScalingFactorPerMonitor(Control argControl)
		{
			using (var graphics = argControl.CreateGraphics())
			{
				return graphics.DpiX / DPIs.ppi96;
			}
		}
	}
}
