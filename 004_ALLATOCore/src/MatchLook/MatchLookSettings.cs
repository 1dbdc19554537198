namespace ALLATO.Core.MatchLook
{
    /// <summary>
    /// Holds settings for the match look on-image tool. This just holds the booleans, so we can properly save and load the settings.
    /// </summary>
    public class MatchLookSettings
    {
        #region Check Boxes

        /// <summary>
        /// Use exposure
        /// </summary>
        public bool UseExposure { get; set; } = true;

        /// <summary>
        /// Use white balance
        /// </summary>
        public bool UseWhiteBalance { get; set; } = true;

        /// <summary>
        /// Use contrast
        /// </summary>
        public bool UseContrast { get; set; } = true;

        /// <summary>
        /// Use brightness
        /// </summary>
        public bool UseBrightness { get; set; } = true;

        /// <summary>
        /// Use highlights and shadows
        /// </summary>
        public bool UseHDRHightlightShadow { get; set; } = true;

        /// <summary>
        /// Use whites and blacks
        /// </summary>
        public bool UseHDRWhiteBlack { get; set; } = true;

        /// <summary>
        /// Use levels input
        /// </summary>
        public bool UseLevels { get; set; } = true;

        /// <summary>
        /// Use luma curve
        /// </summary>
        public bool UseLuma { get; set; } = true;

        /// <summary>
        /// Use saturation
        /// </summary>
        public bool UseSaturation { get; set; } = true;

        /// <summary>
        /// Use basic color editor
        /// </summary>
        public bool UseBasicColorEditor { get; set; } = true;

        /// <summary>
        /// Match b/w
        /// </summary>
        public bool UseBlackWhite { get; set; } = true;

        /// <summary>
        /// Use color balance master
        /// </summary>
        public bool UseColorBalanceMaster { get; set; } = true;

        /// <summary>
        /// Use color balance shadow, highlight, and mid tone
        /// </summary>
        public bool UseColorBalanceSMH { get; set; } = true;

        /// <summary>
        /// Use color channel curves
        /// </summary>
        public bool UseColorChannelCurves { get; set; } = true;
        #endregion

        #region Other

        /// <summary>
        /// The number value based on the Impact slider tool bar
        /// </summary>
        public float Impact { get; set; } = 100;

        /// <summary>
        /// Determines whether we should be locking the look during adjustments, which means no variance or adjustments coming from brush movement
        /// </summary>
        public bool LockLook { get; set; }
        /// <summary>
        /// Determines whether we should be applying the adjustment to a brand new layer
        /// </summary>
        public bool ApplyToNewLayer { get; set; }
        #endregion
    }
}
