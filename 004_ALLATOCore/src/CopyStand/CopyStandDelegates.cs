namespace ALLATO.Core.CopyStand
{
    /// <summary>
    /// Delegates for the CopyStand.
    /// </summary>
    public class CopyStandDelegates
    {
        /// <summary>
        /// Delegate for the CopyStand initialized event.
        /// </summary>
        public delegate void CopyStandManagerInitialized();

        /// <summary>
        /// Delegate for the CopyStand property changed event.
        /// </summary>
        /// <param name="argPropertyName">Name of the property that was changed.</param>
        public delegate void CopyStandPropertyChanged(string argPropertyName);

        /// <summary>
        /// Delegate for the CopyStand connected event.
        /// </summary>
        /// <param name="argConnected">True if the copy stand is connected, false otherwise.</param>
        public delegate void CopyStandConnectedDisconnected(bool argConnected);

        /// <summary>
        /// Delegate for the CopyStand calibrated event.
        /// </summary>
        /// <param name="argSuccess">True if the calibration was successful, false otherwise.</param>
        public delegate void CopyStandCalibrated (bool argSuccess);
    }
}
