/*
 * Lists the targets processing can render for, from files to thumbnails.
 */
namespace ALLATO.Core.DestinationProcessing;

public enum ProcessingMode
{
    File,
    PrintViewer,
    Viewer,
    ViewerProofing,
    Thumbnail,
    WebContactSheet
}
