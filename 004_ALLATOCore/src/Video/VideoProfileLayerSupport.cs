/*
 * Per-layer record: a name that may be null, plus enabled, repair and supported flags.
 */
namespace ALLATO.Core.Video;

public record VideoProfileLayerSupport(string? LayerName, bool IsEnabled, bool IsRepairLayer, bool IsSupported);
