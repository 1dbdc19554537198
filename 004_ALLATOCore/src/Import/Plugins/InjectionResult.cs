/*
 * Property injection outcome; PartialSuccess is zero, so it is the default value.
 */
namespace ALLATO.Core.Import.Plugins;

public enum InjectionResult
{
    PartialSuccess,
    FullSuccess
}
