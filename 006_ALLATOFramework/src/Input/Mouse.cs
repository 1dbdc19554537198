/*
 * Reads recent cursor positions from the Win32 GetMouseMovePointsEx history and keeps those at or
 * after a timestamp. The public overload packs a screen point into the struct the API expects. The
 * private overload fills a fixed 60-entry buffer, turns 16-bit coordinates back into signed
 * values, and moves the kept points to the front of the same array, which it returns as a segment.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ALLATO.Framework.Input
{
    public class Mouse
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MOUSEMOVEPOINT
        {
            public int x;
            public int y;
            public int time;
            public IntPtr dwExtraInfo;

            public override string ToString() { return $"({x},{y})"; }
        }
        
        public const int GMMP_USE_DISPLAY_POINTS = 1;
        public const int GMMP_USE_HIGH_RESOLUTION_POINTS = 2;

        private const int ERROR_POINT_NOT_FOUND = 1171;

        [DllImport("user32.dll", EntryPoint="GetMouseMovePointsEx", ExactSpelling=true, CharSet=CharSet.Auto, SetLastError=true)]
        internal static extern int GetMouseMovePointsEx(uint cbSize, [In] ref MOUSEMOVEPOINT pointsIn, [Out] MOUSEMOVEPOINT[] pointsBufferOut, int nBufPoints, uint resolution);

        public static ArraySegment<MOUSEMOVEPOINT> GetLastCoordinates(Point PointInScreenCoordinates, int onlyEventsAfterThisTimestamp)
        {
            // The API takes coordinates in 16 bits, so the point is masked; for example, -2
            // becomes 0xFFFE.
            var CurrentPoint = new MOUSEMOVEPOINT()
            {
                x=PointInScreenCoordinates.X & 0xFFFF, y=PointInScreenCoordinates.Y & 0xFFFF
            };
            return GetLastCoordinates(CurrentPoint, onlyEventsAfterThisTimestamp);
        }

        static ArraySegment<MOUSEMOVEPOINT> GetLastCoordinates(MOUSEMOVEPOINT currentPoint, int onlyEventsAfterThisTimestamp)
        {
            const int GetPointsLimit = 60;
            var       GetMouseMovePointsResult = new MOUSEMOVEPOINT[GetPointsLimit];
            var       foundPointsCount         = GetMouseMovePointsEx((uint) Marshal.SizeOf(currentPoint), ref currentPoint, GetMouseMovePointsResult, GetPointsLimit, GMMP_USE_DISPLAY_POINTS);

            // A point missing from the history is not logged. Like any other failure, it yields an
            // empty segment.
            if (foundPointsCount == -1) //(WinAPI GetMouseMovePointsEx failed) Operation failed
            {
                var GetMouseMovePointsExErrorCode = Marshal.GetLastWin32Error();

                if ((ERROR_POINT_NOT_FOUND != unchecked(GetMouseMovePointsExErrorCode)))
                {
                    var WinAPI_ERROR = "GetLastCoordinates failed: " + GetMouseMovePointsExErrorCode.ToString();
                    Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Application, WinAPI_ERROR);
                }

                return new ArraySegment<MOUSEMOVEPOINT>(new MOUSEMOVEPOINT[0]);
            }

            int    returnPointCount     = 0;
            for ( int  i                = 0; i < foundPointsCount; i++)
            {
                var   coordinates        = GetMouseMovePointsResult[i];
                // Points arrive newest first, so the first point older than the cutoff ends the
                // scan. A time equal to the cutoff is kept.
                if ( coordinates.time < onlyEventsAfterThisTimestamp )
                {
                    break;
                } //We reached already the past

                // Restores the sign lost by the mask: 0xFFFE (65534) becomes -2, so positions left
                // of or above the primary monitor come back negative.
                if ( coordinates.x > 0x7FFF )
                {
                    coordinates.x = unchecked((int) ((uint)coordinates.x | 0xFFFF0000));
                }

                if ( coordinates.y > 0x7FFF )
                {
                    coordinates.y = unchecked((int) ((uint)coordinates.y | 0xFFFF0000));
                }

                // Kept points overwrite the buffer from index 0. No unread entry is lost, because
                // returnPointCount never exceeds i.
                GetMouseMovePointsResult[returnPointCount] = coordinates;
                ++returnPointCount;
            }

            return new ArraySegment<MOUSEMOVEPOINT>(GetMouseMovePointsResult, 0, returnPointCount);
        }
    }
}
