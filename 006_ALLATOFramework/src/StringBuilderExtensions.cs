/*
 * Adds StringBuilder helpers that write indented formatted lines and dashed separators.
 */
using System.Text;

namespace ALLATO.Framework
{
    public static class StringBuilderExtensions
  {
    public static void Append(this StringBuilder argSb, int argLevel, string argInfo, params object[] argParam)
    {
      // Indents by two spaces per level, so level 3 gives six spaces.
      argSb.Append(' ', argLevel * 2);
      argSb.AppendFormat(argInfo, argParam);
      argSb.AppendLine();
    }

    public static void AppendDashedLine(this StringBuilder argSb, int argWidth)
    {
      argSb.Append('-', argWidth);
      argSb.AppendLine();
    }
  }
}
