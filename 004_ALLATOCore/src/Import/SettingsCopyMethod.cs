/*
 * How settings are copied: not at all, joined, or overwritten.
 */
namespace ALLATO.Core.Import
{
    public enum SettingsCopyMethod
    {
        None = 0,
        Join = 1,
        Overwrite = 2
    }
}
