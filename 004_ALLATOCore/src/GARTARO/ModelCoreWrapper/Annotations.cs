/*
 * Converts annotation strokes to and from their text form. Writing skips null strokes and prints
 * numbers in round-trip form. Reading splits the text into lines and each line into fields, and it
 * rebuilds the colour bytes from the hex value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The annotation strokes drawn on a variant. They are stored as text: one stroke a line,
    /// "width|#AARRGGBB|x,y;x,y;..." with invariant numbers; an empty text is no strokes.
    /// </summary>
    public sealed class Annotations
    {
        public List<AnnotationsLine> Lines { get; } = new List<AnnotationsLine>();

        public string SerializeToString()
        {
            var text = new StringBuilder();
            // Null entries in Lines are skipped, so they produce no empty line.
            foreach (AnnotationsLine line in Lines.Where(l => l != null))
            {
                if (text.Length > 0)
                {
                    // The separator goes only between strokes, so the text never ends with a
                    // newline.
                    text.Append('\n');
                }

                // The "R" format keeps enough digits for double.Parse to return the same width.
                text.Append(line.Width.ToString("R", CultureInfo.InvariantCulture)).Append('|');
                // Each byte becomes two hex digits in alpha, red, green, blue order, so opaque red
                // (255, 255, 0, 0) becomes "#FFFF0000".
                text.AppendFormat(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}|", line.Argb[0], line.Argb[1], line.Argb[2], line.Argb[3]);
                text.Append(string.Join(";", line.Points.Select(p =>
                    p.X.ToString("R", CultureInfo.InvariantCulture) + "," + p.Y.ToString("R", CultureInfo.InvariantCulture))));
            }

            return text.ToString();
        }

        public static Annotations DeserializeFromString(string argText)
        {
            var annotations = new Annotations();
            if (string.IsNullOrEmpty(argText))
            {
                return annotations;
            }

            foreach (string stroke in argText.Split('\n'))
            {
                string[] parts = stroke.Split('|');
                // A line without exactly three fields is dropped rather than failing the whole
                // text.
                if (parts.Length != 3)
                {
                    continue;
                }

                double width = double.Parse(parts[0], CultureInfo.InvariantCulture);
                uint argb = uint.Parse(parts[1].TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // The shifts split the value back into bytes: 0xFFFF0000 gives 255, 255, 0, 0.
                byte[] color = { (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb };
                // Empty entries are removed, so "2|#FF000000|" reads as a stroke with no points.
                IEnumerable<Point> points = parts[2].Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(p =>
                {
                    string[] xy = p.Split(',');
                    return new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
                });
                annotations.Lines.Add(new AnnotationsLine(points, color, width));
            }

            return annotations;
        }
    }
}
