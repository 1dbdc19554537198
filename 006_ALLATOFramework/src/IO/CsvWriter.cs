/*
 * Collects CSV rows in a StringBuilder through WriteLine and writes them all at once in
 * WriteToFile. The buffer is never cleared, so a second WriteToFile writes every row again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace ALLATO.Framework.IO;

public class CsvWriter
{
    public readonly string Delimiter;

    [NotNull]
    private StringBuilder m_csvLines = new StringBuilder();

    public CsvWriter(string argDelimiter = ",")
    {
        Delimiter = argDelimiter;
    }

    public void WriteLine([NotNull] IEnumerable<string> argValues)
    {
        var line = string.Join(Delimiter, argValues.Select(EscapeValue));
        m_csvLines.AppendLine(line);
    }

    /// <summary>
    /// Quotes a value that contains the delimiter, a quote or a line break, and doubles any inner
    /// quotes, so a"b becomes "a""b". A null value stays null, and string.Join writes it as an
    /// empty field.
    /// </summary>
    private string EscapeValue(string argValue)
    {
        if (argValue == null)
        {
            return argValue;
        }

        if ((!string.IsNullOrEmpty(Delimiter) && argValue.Contains(Delimiter))
            || argValue.Contains("\"") || argValue.Contains("\n") || argValue.Contains("\r"))
        {
            return "\"" + argValue.Replace("\"", "\"\"") + "\"";
        }

        return argValue;
    }

    public void WriteToFile(string argFilePath)
    {
        using (var sw = new StreamWriter(
                   PathHelper.FindFreeFilename(argFilePath),
                   append: false
               ))
        {
            sw.Write(m_csvLines);
        }
    }
}
