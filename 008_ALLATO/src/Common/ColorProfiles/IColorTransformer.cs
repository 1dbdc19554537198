/*
 * Contract for converting a bitmap, a WPF color or a MultiColor under a rendering intent with a
 * list of color profile paths; each overload returns the converted value.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.OpenCore;

namespace ALLATO.Common.ColorProfiles
{
    public interface IColorTransformer
    {
        BitmapSource Transform([NotNull] BitmapSource argBitmap, RenderingIntentEnum argIntent, params string[] argColorProfiles);

        Color Transform([NotNull] Color argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles);

        MultiColor Transform([NotNull] MultiColor argColor, RenderingIntentEnum argIntent, params string[] argColorProfiles);
    }
}
