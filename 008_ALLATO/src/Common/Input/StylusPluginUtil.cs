/*
 * Static helpers for WPF stylus input. One compares integer timestamps while allowing for
 * wraparound. The others scan every tablet device for a stylus id to read its inverted state or
 * its buttons, and IsBarrelButtonDown builds on GetStylusButtons.
 */
using System;
using System.Linq;
using System.Windows.Input;


namespace ALLATO.Common.Input
{
	public class StylusPluginUtil
	{
		public static bool IsTimestampAfter(int argStartTime, int argLastTime, int argTimestamp)
		{
			// Start 100, last 200: timestamp 250 is after, and so is -5, because a positive last
			// with a negative timestamp means the counter wrapped.
			if(argLastTime >= argStartTime) {
				if(argTimestamp >= argLastTime) {
					return true;
				}
				if((argLastTime > 0) && (argTimestamp < 0)) {
					//タイムスタンプがオーバーフローした場合
					return true;
				}
				return false;
			}
			// Last below start means the counter already wrapped, so only values from last up to
			// start count.
			if( (argTimestamp >= argLastTime) && (argTimestamp <= argStartTime) ) {
				return true;
			}
			return false;
		}

		public static bool IsStylusInverted(int argStylusId)
		{
			TabletDeviceCollection tds = Tablet.TabletDevices;
			for(int i=0; i<tds.Count; ++i) {
				TabletDevice td = tds[i];
				if(td?.StylusDevices == null) {
					continue;
				}
				// The first device whose stylus id matches decides the result.
				foreach(StylusDevice sd in td.StylusDevices) {
					if(argStylusId == sd.Id) {
						return sd.Inverted;
					}
				}
			}
			return false;
		}

		public static StylusButtonCollection GetStylusButtons(int argStylusId)
		{
			TabletDeviceCollection tds = Tablet.TabletDevices;
			for(int i=0; i<tds.Count; ++i) {
				TabletDevice td = tds[i];
				if(td?.StylusDevices == null) {
					continue;
				}
				foreach(StylusDevice sd in td.StylusDevices) {
					if(argStylusId == sd.Id) {
						return sd.StylusButtons;
					}
				}
			}
			// A null return here makes IsBarrelButtonDown report false.
			return null;
		}

		public static bool IsBarrelButtonDown(int argStylusId)
		{
			StylusButtonCollection sbs = GetStylusButtons(argStylusId);
			if(sbs == null) {
				return false;
			}
			// Buttons are matched by the "Barrel" substring in their name, not by a fixed
			// identifier.
			return sbs.Any(sb => sb?.Name != null
								 && sb.Name.Contains("Barrel")
								 && (sb.StylusButtonState == StylusButtonState.Down)
							);
		}
	} /*StylusPluginUtil*/
} /*ALLATO.Common.Input*/
