/*
 * Supplies the fixed folder names of a session, which are Capture, Output, Selects and Trash, as
 * read-only properties returning constant strings.
 */
namespace ALLATO.Common
{
  public static class SessionFolderNames
  {
    public static string CaptureFolderName
    {
      get
      {
        return "Capture";
      }
    }

    public static string OutputFolderName
    {
      get
      {
        return "Output";
      }
    }

    public static string SelectsFolderName
    {
      get
      {
        return "Selects";
      }
    }

    public static string TrashFolderName
    {
      get
      {
        return "Trash";
      }
    }
  }
}
