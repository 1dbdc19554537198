/*
 * Defines callback signatures that turn a file name into a loaded color profile or film curve.
 */
using ALLATO.Common.ColorProfiles;

namespace ALLATO.Core
{
    public delegate InputColorProfile ColorProfileLoader(string filename);
    public delegate FilmCurve        FilmCurveLoader    (string filename);
}
