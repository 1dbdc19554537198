/*
 * Exposes the Match Look tool's options for binding and raises PropertyChanged for them. Each
 * check-box flag, and also Impact, LockLook and ApplyToNewLayer, reads and writes straight through
 * m_settings.Value, so the model keeps no copy of these values. Each setter raises PropertyChanged
 * only when the new value differs from the stored one. Thumbnails is the one value the model holds
 * itself. LoadPreset copies a preset's bitmaps and flags in, and ResetSettings writes the defaults
 * of a fresh MatchLookSettings; both go through the property setters, so listeners hear about each
 * real change.
 */
using ALLATO.Core.Presets;
using ALLATO.Framework.Settings;
using ALLATO.ImageCoreWrapper.ImageCore;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using ALLATO.Core.Presets;

namespace ALLATO.Core.MatchLook
{
    /// <summary>
    /// Holds all relevant match look data, including things like contrast and saturation and the MatchLook settings
    /// </summary>
    public class MatchLookModel : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argSettings">Settings provider for this Model</param>
        public MatchLookModel(ISettingsProvider<MatchLookSettings> argSettings)
        {
            // The provider is used on every property read and write, and it is set only here.
            m_settings = argSettings;
        }

        #region Settings Operation

        /// <summary>
        /// Loads basic settings from a preset model and stores it in a <see cref="MatchLookSettings"/> object
        /// </summary>
        /// <param name="argMatchLookPresetModel">Model containing all events required for modification</param>
        public void LoadPreset(MatchLookPresetModel argMatchLookPresetModel)
        {
            //convert 
            var viewModelBitmaps = new List<BitmapSource>();
            // The bitmaps go into a new list, so the Thumbnails setter's reference check always
            // sees a change and raises PropertyChanged.
            foreach (var iCoreBmp in argMatchLookPresetModel.Bitmaps)
            {
                // Each preset bitmap is converted with ToBitmapSourceDeepCopy, so the list holds
                // BitmapSource objects instead of the preset's own bitmaps.
                viewModelBitmaps.Add(iCoreBmp.ToBitmapSourceDeepCopy(true));
            }
            this.Thumbnails = viewModelBitmaps;
            // Each flag goes through its property setter, so listeners get one PropertyChanged for
            // each value that actually differs from the current setting.
            Exposure = argMatchLookPresetModel.Exposure;
            WhiteBalance = argMatchLookPresetModel.WhiteBalance;
            Contrast = argMatchLookPresetModel.Contrast;
            Brightness = argMatchLookPresetModel.Brightness;
            HDRHighlightsAndShadows = argMatchLookPresetModel.HdrHighlightsAndShadows;
            HDRWhitesAndBlacks = argMatchLookPresetModel.HdrWhitesAndBlacks;
            Impact = argMatchLookPresetModel.Impact;
            LevelsInput = argMatchLookPresetModel.LevelsInput;
            LumaCurve = argMatchLookPresetModel.LumaCurve;
            Saturation = argMatchLookPresetModel.Saturation;
            BasicColorEditor = argMatchLookPresetModel.BasicColorEditor;
            BW = argMatchLookPresetModel.Bw;
            ColorBalanceMaster = argMatchLookPresetModel.ColorBalanceMaster;
            ColorBalanceSMH = argMatchLookPresetModel.ColorBalanceSMH;
            // LockLook and ApplyToNewLayer are not copied here, so they keep whatever values they
            // had.
            ColorChannelCurves = argMatchLookPresetModel.ColorChannelCurves;
        }

        /// <summary>
        /// Resets all values in this <see cref="MatchLookSettings"/> object
        /// </summary>
        public void ResetSettings()
        {
            // Clearing the thumbnails raises PropertyChanged unless they were already null.
            this.Thumbnails = null;
            // A fresh instance supplies the defaults: every Use flag true, Impact 100, and
            // LockLook and ApplyToNewLayer false.
            var settings = new MatchLookSettings();
            // Because the defaults are written through the setters, resetting settings that are
            // already at their defaults raises no flag events; only Thumbnails may still notify.
            Exposure = settings.UseExposure;
            WhiteBalance = settings.UseWhiteBalance;
            Contrast = settings.UseContrast;
            Brightness = settings.UseBrightness;
            HDRHighlightsAndShadows = settings.UseHDRHightlightShadow;
            HDRWhitesAndBlacks = settings.UseHDRWhiteBlack;
            LevelsInput = settings.UseLevels;
            LumaCurve = settings.UseLuma;
            Saturation = settings.UseSaturation;
            BasicColorEditor = settings.UseBasicColorEditor;
            BW = settings.UseBlackWhite;
            ColorBalanceMaster = settings.UseColorBalanceMaster;
            ColorBalanceSMH = settings.UseColorBalanceSMH;
            ColorChannelCurves = settings.UseColorChannelCurves;
            // Unlike LoadPreset, the reset also covers LockLook and ApplyToNewLayer.
            LockLook = settings.LockLook;
            ApplyToNewLayer = settings.ApplyToNewLayer;
            // Impact returns to 100, which raises PropertyChanged only if the value was something
            // else.
            Impact = settings.Impact;
        }

        #endregion

        /// <summary>
        /// List of the Thumbnails to be shown on the left side of the match look brush during live adjustments
        /// </summary>
        public IEnumerable<BitmapSource>? Thumbnails
        {
            get
            {
                // Returns whatever was last assigned, including null.
                return m_thumbnailBitmaps;
            }
            set
            {
                // The check compares references, so a different list holding the same bitmaps
                // still counts as a change, while passing the current list back does nothing.
                if (m_thumbnailBitmaps == value)
                {
                    return;
                }
                else
                {
                    m_thumbnailBitmaps = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Check Boxes

        /// <summary>
        /// Match exposure
        /// </summary>
        public bool Exposure
        {
            get
            {
                return m_settings.Value.UseExposure;
            }
            set
            {
                // The equality check keeps a repeated set, such as a binding writing back the same
                // value, from raising PropertyChanged.
                if (m_settings.Value.UseExposure == value) return;
                // The value is stored before the event is raised, so handlers that read Exposure
                // see the new value.
                m_settings.Value.UseExposure = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match white balance
        /// </summary>
        public bool WhiteBalance
        {
            get
            {
                return m_settings.Value.UseWhiteBalance;
            }
            set
            {
                if (m_settings.Value.UseWhiteBalance == value) return;
                m_settings.Value.UseWhiteBalance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match contrast
        /// </summary>
        public bool Contrast
        {
            get
            {
                return m_settings.Value.UseContrast;
            }
            set
            {
                if (m_settings.Value.UseContrast == value) return;
                m_settings.Value.UseContrast = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match brightness
        /// </summary>
        public bool Brightness
        {
            get
            {
                return m_settings.Value.UseBrightness;
            }
            set
            {
                if (m_settings.Value.UseBrightness == value) return;
                m_settings.Value.UseBrightness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match highlights and shadows
        /// </summary>
        public bool HDRHighlightsAndShadows
        {
            get
            {
                return m_settings.Value.UseHDRHightlightShadow;
            }
            set
            {
                // This property maps to UseHDRHightlightShadow, spelled as in MatchLookSettings.
                if (m_settings.Value.UseHDRHightlightShadow == value) return;
                m_settings.Value.UseHDRHightlightShadow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match whites and blacks
        /// </summary>
        public bool HDRWhitesAndBlacks
        {
            get
            {
                return m_settings.Value.UseHDRWhiteBlack;
            }
            set
            {
                if (m_settings.Value.UseHDRWhiteBlack == value) return;
                m_settings.Value.UseHDRWhiteBlack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match levels input
        /// </summary>
        public bool LevelsInput
        {
            get
            {
                return m_settings.Value.UseLevels;
            }
            set
            {
                // LevelsInput is stored as UseLevels.
                if (m_settings.Value.UseLevels == value) return;
                m_settings.Value.UseLevels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match luma curve
        /// </summary>
        public bool LumaCurve
        {
            get
            {
                return m_settings.Value.UseLuma;
            }
            set
            {
                // LumaCurve is stored as UseLuma.
                if (m_settings.Value.UseLuma == value) return;
                m_settings.Value.UseLuma = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match saturation
        /// </summary>
        public bool Saturation
        {
            get
            {
                return m_settings.Value.UseSaturation;
            }
            set
            {
                if (m_settings.Value.UseSaturation == value) return;
                m_settings.Value.UseSaturation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match basic color editor
        /// </summary>
        public bool BasicColorEditor
        {
            get
            {
                return m_settings.Value.UseBasicColorEditor;
            }
            set
            {
                if (m_settings.Value.UseBasicColorEditor == value) return;
                m_settings.Value.UseBasicColorEditor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match b/w
        /// </summary>
        public bool BW
        {
            get
            {
                return m_settings.Value.UseBlackWhite;
            }
            set
            {
                // BW is stored as UseBlackWhite.
                if (m_settings.Value.UseBlackWhite == value) return;
                m_settings.Value.UseBlackWhite = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match color balance master
        /// </summary>
        public bool ColorBalanceMaster
        {
            get
            {
                return m_settings.Value.UseColorBalanceMaster;
            }
            set
            {
                if (m_settings.Value.UseColorBalanceMaster == value) return;
                m_settings.Value.UseColorBalanceMaster = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match color balance shadow, highlight, and mid tone
        /// </summary>
        public bool ColorBalanceSMH
        {
            get
            {
                return m_settings.Value.UseColorBalanceSMH;
            }
            set
            {
                if (m_settings.Value.UseColorBalanceSMH == value) return;
                m_settings.Value.UseColorBalanceSMH = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Match color channel curves
        /// </summary>
        public bool ColorChannelCurves
        {
            get
            {
                return m_settings.Value.UseColorChannelCurves;
            }
            set
            {
                if (m_settings.Value.UseColorChannelCurves == value) return;
                m_settings.Value.UseColorChannelCurves = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Other

        /// <summary>
        /// The number value based on the Impact slider tool bar
        /// </summary>
        public float Impact
        {
            // Impact, LockLook and ApplyToNewLayer follow the same pass-through pattern as the
            // check boxes.
            get
            {
                return m_settings.Value.Impact;
            }
            set
            {
                // This is an exact float comparison, so setting 50 when 50 is stored raises
                // nothing, while 50.0001 counts as a change.
                if (m_settings.Value.Impact == value) return;
                m_settings.Value.Impact = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines whether we should be locking the look during adjustments, which means no variance or adjustments coming from brush movement
        /// </summary>
        public bool LockLook
        {
            get
            {
                return m_settings.Value.LockLook;
            }
            set
            {
                // LockLook defaults to false, so ResetSettings notifies for it only when it had
                // been turned on.
                if (m_settings.Value.LockLook == value) return;
                m_settings.Value.LockLook = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines whether we should be applying the adjustment to a brand new layer
        /// </summary>
        public bool ApplyToNewLayer
        {
            get
            {
                return m_settings.Value.ApplyToNewLayer;
            }
            set
            {
                // ApplyToNewLayer also defaults to false and changes only through this setter or
                // ResetSettings.
                if (m_settings.Value.ApplyToNewLayer == value) return;
                m_settings.Value.ApplyToNewLayer = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private Properties
        /// <summary>
        /// Holds every flag as well as Impact, LockLook and ApplyToNewLayer; it is assigned once in
        /// the constructor.
        /// </summary>
        private readonly ISettingsProvider<MatchLookSettings> m_settings;

        /// <summary>
        /// Stays null after ResetSettings until a preset is loaded or Thumbnails is set.
        /// </summary>
        private IEnumerable<BitmapSource>? m_thumbnailBitmaps;

        /// <summary>
        /// Invokes the Property Changed event
        /// </summary>
        /// <param name="argPropertyName">The name of the property</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string? argPropertyName = null)
        {
            // CallerMemberName fills in the calling property, so the Exposure setter raises the
            // event for "Exposure"; when there are no subscribers, nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
        }

        #endregion
    }
}
