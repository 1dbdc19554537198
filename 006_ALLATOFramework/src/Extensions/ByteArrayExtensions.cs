/*
 * Turns bytes into uppercase hex, two digits each, e.g. {10, 255} gives "0AFF".
 */
using System.Text;

namespace ALLATO.Framework.Extensions
{
  public static class ByteArrayExtensions
  {
    public static string ToHexRepresentation(this byte[] argBytes)
    {
      StringBuilder lBuilder = new StringBuilder();
      foreach (byte lByte in argBytes)
      {
        lBuilder.Append(lByte.ToString("X2"));
      }

      return lBuilder.ToString();
    }
  }
}
