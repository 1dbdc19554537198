namespace ALLATO.Core
{
    /// <summary>
    /// An object of the application's settings, handed in by the host program. Its settings are its
    /// public properties, read and written by name (see <see cref="AppSettingsProvider{T}"/>).
    /// </summary>
    public interface IAppSetting
    {
    }
}
