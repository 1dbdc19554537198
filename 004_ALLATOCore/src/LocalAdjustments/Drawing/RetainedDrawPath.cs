/*
 * Collects a brush stroke as four parallel lists, one entry per point holding x, y, time stamp and
 * brush, and replays it on a mask with the native IC_MaskDrawPath. AddPoints has to fill the lists
 * before Draw. Draw copies them into unmanaged memory, calls the native function and frees every
 * buffer in a finally block. The output handle is always the input handle.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using ALLATO.Framework.NativeInterop;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal sealed class RetainedDrawPath : IMaskDrawingAction
{
    public const int AIR_BRUSH_INTERVAL = 100;

    /// <summary>
    /// When true, Draw adds the active-path flag to the native call on top of the flag that keeps
    /// settings for the next path.
    /// </summary>
    private readonly bool m_doCreateNewPath;

    [NotNull]
    private readonly List<IC_Brush> m_brushes = new();
    [NotNull]
    private readonly List<int> m_xCoordinates = new();
    [NotNull]
    private readonly List<int> m_yCoordinates = new();
    [NotNull]
    private readonly List<int> m_timeStamps = new();

    internal RetainedDrawPath(bool argDoCreateNewPath)
    {
        m_doCreateNewPath = argDoCreateNewPath;
    }

    public bool Draw(LocalAdjustmentsMaskHandle argInputHandle, int argMaskIndexInProcSettings,
        ref IC_ProcessSettings argIcProcSett, [NotNull] Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation, out LocalAdjustmentsMaskHandle argOutputHandle)
    {
        argOutputHandle = argInputHandle;
        return Draw(argInputHandle);
    }

    public override string ToString()
    {
        var firstBrush = m_brushes.FirstOrDefault();
        var brushInfo = string.Empty;
        if (m_brushes.Count > 0)
        {
            brushInfo += $" First brush: " +
                         $"'" +
                         $"Flow: {firstBrush.flow} " +
                         $"Hardness: {firstBrush.hardness} " +
                         $"Opacity: {firstBrush.opacity} " +
                         $"Size: {firstBrush.size}'";

        }

        return GetType().Name +
               brushInfo +
               $" First X: {m_xCoordinates.FirstOrDefault()}" +
               $" First Y: {m_yCoordinates.FirstOrDefault()}" +
               $" First Time: {m_timeStamps.FirstOrDefault()}";
    }

    private bool Draw(LocalAdjustmentsMaskHandle argHandle)
    {
        if (argHandle == null || argHandle.IsInvalid)
        {
            Log.LogLineAndDebugFail("Error when RetainedDrawPath. Mask handle is NULL or invalid");
            return false;
        }

        // An empty path returns false without touching native memory, which also keeps
        // ArrayToNative from being called with a count of zero.
        if (m_xCoordinates.Count == 0)
        {
            return false;
        }

        var nativeX = ArrayToNative(m_xCoordinates);
        var nativeY = ArrayToNative(m_yCoordinates);
        var nativeTimeStamps = ArrayToNative(m_timeStamps);
        var nativeBrushes = m_brushes.ToNativeArray();
        var nativeCount = new int[1].ToNativeArray();

        try
        {
            IC_DrawPathFlags flags = IC_DrawPathFlags.kIC_DrawPathFlagsKeepSettingsForNextPath;

            if (m_doCreateNewPath)
            {
                flags |= IC_DrawPathFlags.kIC_DrawPathFlagsActivePath;
            }

            IC_Result result = ImgCoreDll.IC_MaskDrawPath(argHandle, (int)flags, m_xCoordinates.Count, nativeBrushes, nativeX,
                nativeY, nativeTimeStamps, nativeCount);
            // resAborted is accepted like resOK; any other result is logged, reported to analytics
            // with the new-path flag and turned into false, while the finally block still frees
            // the buffers.
            if (IsUnexpectedError(result))
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Masking, $"MaskDraw failed. Error: {result}");
                MaskAnalyticsReporter.Instance.TrackBrushingFailedByDrawPath(result, m_doCreateNewPath);
                return false;
            }
        }
        finally
        {
            Marshal.FreeHGlobal(nativeY);
            Marshal.FreeHGlobal(nativeX);
            Marshal.FreeHGlobal(nativeBrushes);
            Marshal.FreeHGlobal(nativeTimeStamps);
            Marshal.FreeHGlobal(nativeCount);
        }

        return true;
    }

    /// <summary>
    /// Calls to this method are removed by the compiler unless DEBUG is defined.
    /// </summary>
    [Conditional("DEBUG")]
    private static void CheckTimeStampMonotonicity(IReadOnlyList<int> argTimeStamps)
    {
        if (argTimeStamps.Count <= 1)
            return;

        for (var i = 1; i < argTimeStamps.Count; i++)
        {
            var prev = argTimeStamps[i - 1];
            var curr = argTimeStamps[i];
        }
    }

    public void AddPoints(IC_Brush[] argBrushData, RawCoordinateWithTimeStamp[] argCoordinates)
    {
        if (argBrushData == null || argCoordinates == null)
        {
            return;
        }

        // The loop runs over the brush array and indexes the coordinate array with the same i, so
        // argCoordinates must be at least as long as argBrushData; extra coordinates are ignored.
        for (var i = 0; i < argBrushData.Length; i++)
        {
            var coord = argCoordinates[i].Coordinate;
            var timeStamp = argCoordinates[i].TimeStamp;
            // The int casts drop any fractional part, e.g. 12.9 becomes 12.
            var x = (int) coord.X;
            var y = (int) coord.Y;

            // A point whose time stamp is already stored is skipped, and the four lists are
            // appended together so index i names the same point in each; time stamps 10, 20, 10
            // leave two points.
            if (!m_timeStamps.Contains(timeStamp))
            {
                m_xCoordinates.Add(x);
                m_yCoordinates.Add(y);
                m_timeStamps.Add(timeStamp);
                m_brushes.Add(argBrushData[i]);
            }
        }
    }

    /// <summary>
    /// Returns unmanaged memory that the caller must release with Marshal.FreeHGlobal, as Draw does
    /// in its finally block.
    /// </summary>
    private IntPtr ArrayToNative([NotNull] List<int> argX)
    {
        // Allocate a block of memory the size of the integer array and copy the integer array 
        // contents to memory, returning the address of the allocated memory
        IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)) * argX.Count);
        Marshal.Copy(argX.ToArray(), 0, ptr, argX.Count);

        return ptr;
    }

    private bool IsUnexpectedError(IC_Result argResult) => argResult != IC_Result.resOK && argResult != IC_Result.resAborted;
}
