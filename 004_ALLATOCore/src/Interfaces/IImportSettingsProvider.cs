/*
 * Import naming counter and the increment applied to it.
 */
namespace ALLATO.Core.Interfaces {
    public interface IImportSettingsProvider {
        int ImportNamingCounter { get; set; }
        int ImportNamingCounterIncrement { get; set; }
    }
}
