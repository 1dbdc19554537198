using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;

using ALLATO.Framework;

namespace ALLATO.Common
{
	public class Mouse
	{
		public Mouse()
		{
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct MOUSEMOVEPOINT
		{
            public int x;
            public int y;
            public int time;
            public IntPtr dwExtraInfo;

            public override string ToString()
            {
                return string.Format("({0},{1})",x ,y);
            }

			}

		public  const int GMMP_USE_DISPLAY_POINTS  = 1;
        public  const int GMMP_USE_HIGH_RESOLUTION_POINTS = 2;

		[DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetMouseMovePointsEx(
			uint cbSize, 
            [In]ref MOUSEMOVEPOINT pointsIn, 
            [Out] MOUSEMOVEPOINT[] pointsBufferOut,
			int nBufPoints, 
			uint resolution);


        /// <summary>
        /// Returns recent mouse positions in screen pixels, newest first, that are no older than
        /// the given timestamp. Only the low 16 bits of each coordinate are passed in.
        /// </summary>
        public static ArraySegment<MOUSEMOVEPOINT> GetLastCoordinates(Point PointInScreenCoordinates, int onlyEventsAfterThisTimestamp)
        {
            return GetLastCoordinates(new MOUSEMOVEPOINT { x = PointInScreenCoordinates.X & 0xffff, y = PointInScreenCoordinates.Y & 0xffff }, onlyEventsAfterThisTimestamp);
        }

        /// <summary>
        /// Note - does not guarantee to return all points with timestamps equal or after the specified timestamp. 
        /// </summary>
        private static ArraySegment<MOUSEMOVEPOINT> GetLastCoordinates(MOUSEMOVEPOINT currentPoint, int onlyEventsAfterThisTimestamp)
        {
            // Sixty points per call. Older history beyond this buffer is never returned.
            MOUSEMOVEPOINT[] pointBuffer = new MOUSEMOVEPOINT[60];
						
            // The native call rejects the request unless cbSize matches the marshalled struct
            // size.
            int sizeOfPoint = Marshal.SizeOf(currentPoint);

            int response = GetMouseMovePointsEx(
			(uint)sizeOfPoint, 
            ref currentPoint,
			pointBuffer,
			60,
			GMMP_USE_DISPLAY_POINTS
			);

            if (response == -1)
            {
                // See http://msdn.microsoft.com/en-au/library/ms648384(v=vs.85).aspx
                int dw = Marshal.GetLastWin32Error();

                // Error 1171 is treated as "no matching points" and is not logged. Every failure
                // returns an empty segment.
                if (dw != 1171) // Not the error we know we get when there are not any recent pointer events that meet the requirements. I.e. ignore the entry in the event log saying "this succeeded"
                {
                    string error = "GetLastCoordinates failed: " + dw;
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, error);
                }

                return new ArraySegment<MOUSEMOVEPOINT>(new MOUSEMOVEPOINT[0]);
            }

            // Points come back newest first, so the first point older than the cutoff ends the
            // run. If none is older, all of the response count is kept.
            int indexOfFirstOld = response;
            for (int i = 0; i < response; i++)
            {
                MOUSEMOVEPOINT temp = pointBuffer[i];

                if (temp.time < onlyEventsAfterThisTimestamp)
                {
                    indexOfFirstOld = i;
                    break;
                }

                // Coordinates arrive as unsigned 16-bit values. For example, 65535 becomes -1
                // here, which restores positions left of or above the primary screen.
                if (temp.x > short.MaxValue) { temp.x -= 0xffff + 1; } //get all negative values to the left of the screen area correct, stored as 2's compliment...
                if (temp.y > short.MaxValue) { temp.y -= 0xffff + 1; }

                pointBuffer[i] = temp;
            }

            return new ArraySegment<MOUSEMOVEPOINT>(pointBuffer, 0, indexOfFirstOld);
        }
	}
}
