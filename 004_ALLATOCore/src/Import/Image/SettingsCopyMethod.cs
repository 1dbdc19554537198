/*
 * How settings are copied: not at all, joined, or overwritten.
 */
namespace ALLATO.Core.Import.Image;

public enum SettingsCopyMethod
{
    None,
    Join,
    Overwrite
}
