/*
 * Singleton pass-through transformer: every overload returns its input as given and ignores the
 * rendering intent and the profile list. It fits wherever an IColorTransformer is required but no
 * conversion should take place.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.OpenCore;

namespace ALLATO.Common.ColorProfiles
{
    public sealed class EchoColorTransformer : IColorTransformer
    {
        public static readonly IColorTransformer Instance = new EchoColorTransformer();

        private EchoColorTransformer()
        {
            
        }

        public Color Transform([NotNull] Color argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles) => argColor;

        public MultiColor Transform([NotNull] MultiColor argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles) => argColor;

        public BitmapSource Transform([NotNull] BitmapSource argBitmap, RenderingIntentEnum argIntent, params string[] argColorProfiles)
            => argBitmap;
    }
}
