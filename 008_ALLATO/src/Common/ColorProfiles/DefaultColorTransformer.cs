/*
 * Singleton transformer that hands each conversion to ColorTransformHelper. When the helper
 * returns null, it returns the input unchanged, so a failed conversion leaves the value as it was.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.OpenCore;

namespace ALLATO.Common.ColorProfiles
{
    public sealed class DefaultColorTransformer : IColorTransformer
    {
        public static readonly IColorTransformer Instance = new DefaultColorTransformer();

        private DefaultColorTransformer()
        {
            
        }

        /// <summary>
        /// The WPF color is lifted to MultiColor for the helper and converted back; a null result
        /// skips ToWPFColor through ?. and falls back to argColor.
        /// </summary>
        [Pure]
        public Color Transform([NotNull] Color argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles)
            => ColorTransformHelper.TransformColor(MultiColor.FromWpfColor(argColor), argIntent, argColorProfiles)?.ToWPFColor() ?? argColor;

        [Pure]
        public MultiColor Transform([NotNull] MultiColor argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles)
            => ColorTransformHelper.TransformColor(argColor, argIntent, argColorProfiles) ?? argColor;

        [Pure]
        public BitmapSource Transform([NotNull] BitmapSource argBitmap, RenderingIntentEnum argIntent, params string[] argColorProfiles)
            => ColorTransformHelper.TransformBitmapSource(argBitmap, argIntent, argColorProfiles) ?? argBitmap;
    }
}
