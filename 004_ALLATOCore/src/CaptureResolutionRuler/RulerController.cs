/*
 * Holds the current ruler data and visibility, loaded from storage when constructed, and applies
 * user edits through the validator. Each Set method builds new immutable data, validates it, and
 * replaces Data only if it passes, returning false otherwise. Every change to Data or IsVisible
 * goes through OnPropertyChanged, which saves both values to storage before notifying listeners.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Components.CaptureResolutionRuler;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class RulerController : IRulerController, INotifyPropertyChanged {
		[NotNull] private readonly RulerValidator m_validator;
		[NotNull] private readonly IRulerStorage m_storage;
		[NotNull] private IRulerData m_data;
		private bool m_isVisible;

		public RulerController([NotNull] RulerValidator argValidator, [NotNull] IRulerStorage argStorage) {
			m_storage = argStorage;
			m_validator = argValidator;
			var loaded = m_storage.Load();
			m_data = loaded.rulerData;
			m_isVisible = loaded.isVisible;
		}

		public IRulerData Data {
			get { return m_data; }
			// Unlike IsVisible, assigning Data always saves and notifies, even when the same
			// instance comes back, as with a conversion to the current unit.
			private set {
				m_data = value;
				OnPropertyChanged(nameof(Data));
			}
		}

		public bool IsVisible {
			get { return m_isVisible; }
			set {
				if (m_isVisible == value)
					return;
				m_isVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		/// <summary>
		/// This is recomputed on each read and never raised through PropertyChanged, so listeners
		/// must reread it after a Data change.
		/// </summary>
		public bool IsResolutionTooBig {
			get { return m_validator.IsResolutionTooBig(m_data); }
		}

		public void Reset() {
			// When visibility also changes, Reset saves twice: once for Data and once for
			// IsVisible.
			var reset = m_storage.GetDefault();
			Data = reset.rulerData;
			IsVisible = reset.isVisible;
		}

		public bool SetNewPosition(System.Windows.Point argStartPoint, System.Windows.Point argEndPoint) {
			var ruler = new Ruler(argStartPoint, argEndPoint);
			var newData = Data.NewRuler(ruler);
			if (!m_validator.ValidateLength(newData))
				return false;
			Data = newData;
			return true;
		}


		public bool SetLength(double argValue) {
			var newData = Data.NewLength(argValue);
			if (!m_validator.ValidateLength(newData))
				return false;
			Data = newData;
			return true;
		}

		public bool SetResolution(double argValue) {
			// ValidateResolution also rejects values above the per-unit maximum, which
			// ValidateLength does not check.
			var newData = Data.NewResolution(argValue);
			if (!m_validator.ValidateResolution(newData))
				return false;
			Data = newData;

			return true;
		}

		public void SetLengthUnit(LengthUnit argUnit) {
			Data = Data.Convert(argUnit);
		}

		public void SetResolutionUnit(LengthUnit argUnit) {
			Data = Data.ConvertResolution(argUnit);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null) {
			// Storage is written before listeners run, so handlers that read storage see the new
			// state.
			m_storage.Save(m_data, m_isVisible);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
		}
	}
}
