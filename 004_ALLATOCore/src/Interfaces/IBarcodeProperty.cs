using System.ComponentModel;

namespace ALLATO.Core.Interfaces {
    /// <summary>
    /// Raises PropertyChanged so UI can refresh when the barcode value changes.
    /// </summary>
    public interface IBarcodeProperty : INotifyPropertyChanged {
        /// <summary>
        ///     Gets the barcode value.
        /// </summary>
        /// <returns></returns>
        string GetBarcodeValue();
    }
}
