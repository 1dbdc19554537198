/*
 * Turns a WPF mouse or stylus event into one record of button states, tap count, position and a
 * time-stamped list of points, oldest first. Stylus events take the device's points or a supplied
 * cache. Plain mouse events rebuild the path since the previous event from a pointer history
 * filtered by timestamp, then append the event's own position. The caller keeps the timestamp
 * between events and passes it by reference, so each event gathers only points newer than the last
 * one. Position is the last point, and both Position and the points are then scaled by the
 * visual's device transform.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using ALLATO.Framework;
using Mouse = ALLATO.Framework.Input.Mouse;

namespace ALLATO.Common
{
    public class StylusMouseEventArgs
    {
        public StylusMouseEventArgs(MouseEventArgs argE, UIElement argRelativeTo, ref int argTimestamp)
            :this (argE, argRelativeTo, ref argTimestamp, null) {}
        
        /// <summary>
        /// argTimestamp is read as the lower bound for the mouse history, then overwritten with
        /// this event's timestamp once the points are gathered.
        /// </summary>
        public StylusMouseEventArgs(MouseEventArgs argE, UIElement argRelativeTo, ref int argTimestamp, List<StylusPointWithTimeStamp> argCachedStylusPoints)
        {
            if (argE.StylusDevice != null)
            {
                // Every stylus point is stamped with this event's timestamp rather than a time of
                // its own.
                StylusPoints = GetStylusCollectionFromStylusDevice(argE, argRelativeTo, argE.Timestamp, argCachedStylusPoints);
                Inverted = argE.StylusDevice.Inverted;
            }
            else
            {
                StylusPoints = GetStylusCollectionFromMouseEvent(argE, argRelativeTo, argTimestamp);
                Inverted = false;
            }
            argTimestamp = argE.Timestamp;
            Handled = argE.Handled;
            TimeStamp = argE.Timestamp;
            LeftButton = argE.LeftButton;
            MiddleButton = argE.MiddleButton;
            RightButton = argE.RightButton;
            XButton1 = argE.XButton1;
            XButton2 = argE.XButton2;
            // Button events use ClickCount; for moves, TapCount is 1 while any button is held and
            // 0 otherwise.
            if (argE is MouseButtonEventArgs)
                TapCount = ((MouseButtonEventArgs)argE).ClickCount;
            else if (argE.LeftButton == MouseButtonState.Pressed
                || argE.RightButton == MouseButtonState.Pressed
                || argE.MiddleButton == MouseButtonState.Pressed
                || argE.XButton1 == MouseButtonState.Pressed
                || argE.XButton2 == MouseButtonState.Pressed)
                TapCount = 1;
            else
                TapCount = 0;

            // When left and right are both held, only the left press is reported.
            if (this.LeftButton == MouseButtonState.Pressed && this.RightButton == MouseButtonState.Pressed)
                this.RightButton = MouseButtonState.Released;
            // If gathering failed and the list is empty, Position keeps its default of (0,0).
            if (this.StylusPoints.Count > 0)
            {
                var lastSP = StylusPoints.Last();
                Position = lastSP.point.ToPoint();
            }
            // Runs after Position is set, so Position and the points are scaled together.
            DpiScalePositions(argRelativeTo);
            


        }

        /// <summary>
        /// Prepending keeps the combined list oldest first, provided smea comes from an earlier
        /// event.
        /// </summary>
        public void AddPointsFromOlderEvent(StylusMouseEventArgs smea)
        {
            StylusPoints.InsertRange(0, smea.StylusPoints);
        }

        /// <summary>
        /// Nothing changes when both factors are 1. At 150% scaling both factors are 1.5, so
        /// Position (100,40) becomes (150,60).
        /// </summary>
        public void DpiScalePositions(System.Windows.UIElement relativeTo)
        {
            var dpiMultiplier = GetDPIMultiplier(relativeTo);
            if (dpiMultiplier.X != 1.0 || dpiMultiplier.Y != 1.0)
            {
                this.Position = new Point(this.Position.X * dpiMultiplier.X, this.Position.Y * dpiMultiplier.Y);
                for (int i = 0; i < this.StylusPoints.Count; i++)
                {
                    // The list indexer returns a copy of the struct, so the scaled point is
                    // written back as a new element.
                    var timestamp = this.StylusPoints[i].timeStamp;
                    var point = this.StylusPoints[i].point;
                    point.X *= dpiMultiplier.X;
                    point.Y *= dpiMultiplier.Y;
                    this.StylusPoints[i] = new StylusPointWithTimeStamp(point, timestamp);
                }
            }
        }

        /// <summary>
        /// Builds a single-point record for a manipulation: TapCount is 1, the other buttons stay
        /// Released and no DPI scaling is applied. The timestamp goes only onto the point, and the
        /// TimeStamp property stays 0.
        /// </summary>
        public StylusMouseEventArgs(Point argManipulationOrigin, bool argLeftButtonPressed, int timeStamp)
        {
            LeftButton = argLeftButtonPressed ? MouseButtonState.Pressed : MouseButtonState.Released;
            TapCount = 1;
            Position = argManipulationOrigin;
            var stylusPoint = new StylusPoint(Position.X, Position.Y);
            StylusPoints = new List<StylusPointWithTimeStamp>(new StylusPointWithTimeStamp[] { new StylusPointWithTimeStamp(stylusPoint, timeStamp) });
        }

        public bool Inverted
        {
            get;
            set;
        }

        public int TapCount
        {
            get;
            set;
        }

        public bool Handled
        {
            get;
            set;
        }

        public int TimeStamp
        {
            get;
            set;
        }

        public MouseButtonState LeftButton
        {
            get;
            set;
        }

        public MouseButtonState MiddleButton
        {
            get;
            set;
        }

        public MouseButtonState RightButton
        {
            get;
            set;
        }

        public MouseButtonState XButton1
        {
            get;
            set;
        }

        public MouseButtonState XButton2
        {
            get;
            set;
        }

        public Point Position { get; set; }

        public List<StylusPointWithTimeStamp> StylusPoints { get; set; }
        
        private static List<StylusPointWithTimeStamp> GetStylusCollectionFromStylusDevice(MouseEventArgs argE,  UIElement argRelativeTo, int argTimestamp, List<StylusPointWithTimeStamp> argCachedStylusPoints)
        {
            // A non-empty cache is returned as the same list instance, so later DPI scaling writes
            // into the caller's list.
            if (argCachedStylusPoints != null && argCachedStylusPoints.Count > 0)
                return argCachedStylusPoints;

            var sps = argE.StylusDevice.GetStylusPoints(argRelativeTo);
            // When the device reports no points, the event's own position becomes the single
            // point.
            if (sps.Count == 0)
                sps = new StylusPointCollection(new Point[] { argE.GetPosition(argRelativeTo) });
            var sl = new List<StylusPointWithTimeStamp>();
            foreach (StylusPoint sp in sps)
                sl.Add(new StylusPointWithTimeStamp(sp, argTimestamp));

            return sl;
        }

        private static List<StylusPointWithTimeStamp> GetStylusCollectionFromMouseEvent(MouseEventArgs argE, UIElement argRelativeTo, int argOnlyEventsAfterThisTime)
        {
            var outputList  = new List<StylusPointWithTimeStamp>();

            try
            {
                Point pt = argE.GetPosition(argRelativeTo);
                var mx = Mouse.GetLastCoordinates(argRelativeTo.PointToScreen(pt).ToDrawingPoint(), argOnlyEventsAfterThisTime);
                // The history segment is read from its last element back to its first, so with
                // Offset 0 and Count 3 the points come from indices 2, 1 and 0. Each history point
                // is treated as screen coordinates and mapped back into argRelativeTo.
                var indexOfFirst = mx.Offset + mx.Count - 1;
                for (int i = 0; i < mx.Count; i++)
                {
                    var m = mx.Array[indexOfFirst - i];
                    var wpfPoint = argRelativeTo.PointFromScreen(new Point(m.x, m.y));
                    outputList.Add(new StylusPointWithTimeStamp(new StylusPoint(wpfPoint.X, wpfPoint.Y, 1), m.time));
                }
                // When no exception occurs, the event's own position and timestamp end the list.
                outputList.Add(new StylusPointWithTimeStamp(new StylusPoint(pt.X, pt.Y, 1), argE.Timestamp));

            }
            catch (Exception ex)
            {
                // A failure is logged, and whatever points were gathered before it are returned,
                // possibly none.
                ALLATO.Framework.Log.LogException(ALLATO.Framework.Log.TraceLevel.Error, ALLATO.Framework.Log.TraceTag.Events, ex, "Failed GetStylusCollectionFromMouseEvent");
            }
            return outputList;

        }

        /// <summary>
        /// In high DPI environments, there are DPI multipliers which account for the muptiplication factor between the DPI and the default screen DPI (96). We caclulate this multiplier so that
        /// events and points can be scaled accordingly
        /// </summary>
        public static Point GetDPIMultiplier(System.Windows.Media.Visual visual)
        {
			double m11 = 0.0;
			double m22 = 0.0;

			try
			{
				// TransformToDevice maps device-independent units to pixels, so M11 and M22 are 1
				// at 96 DPI and 1.5 at 144 DPI. If the visual has no presentation source, the
				// lookup throws and the error is logged.
				Matrix m = System.Windows.PresentationSource.FromVisual(visual).CompositionTarget.TransformToDevice;
				m11 = m.M11;
				m22 = m.M22;
			}
			catch (Exception ex)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Events, "Warning: Can't get DPI multipliers: " + ex.ToString());
			}


			// A missing or zero factor falls back to 1, so scaling leaves values unchanged.
			if (m11 == 0.0) m11 = 1.0;
			if (m22 == 0.0) m22 = 1.0;

			return new Point(m11, m22);
        }


        /// <summary>
        /// Held buttons combine into one flag set and TapCount becomes the click count. Position is
        /// truncated to whole pixels and the wheel delta is 0.
        /// </summary>
        public System.Windows.Forms.MouseEventArgs ToWindowsFormsMouseEventArgs()
        {
            System.Windows.Forms.MouseButtons mb = System.Windows.Forms.MouseButtons.None;
            if (LeftButton == MouseButtonState.Pressed)
                mb |= System.Windows.Forms.MouseButtons.Left;
            if (MiddleButton == MouseButtonState.Pressed)
                mb |= System.Windows.Forms.MouseButtons.Middle;
            if (RightButton == MouseButtonState.Pressed)
                mb |= System.Windows.Forms.MouseButtons.Right;
            if (XButton1 == MouseButtonState.Pressed)
                mb |= System.Windows.Forms.MouseButtons.XButton1;
            if (XButton2 == MouseButtonState.Pressed)
                mb |= System.Windows.Forms.MouseButtons.XButton2;
            var ret = new System.Windows.Forms.MouseEventArgs(mb, this.TapCount, (int)this.Position.X, (int)this.Position.Y, 0);
            return ret;
        }
    }
}
