/*
 * Exercises RulerController with RulerValidator and a storage kept in settings form. Drawing a
 * ruler and giving its real length yields a resolution, and switching units rescales the figures.
 * Setting a resolution resizes the ruler about its centre. Refused inputs leave the data
 * unchanged, and a new controller reloads what was saved.
 */
using System.Windows;
using ALLATO.Core.CaptureResolutionRuler;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class CaptureResolutionRulerTests
    {
        // Keeps what the controller saves the way the settings store would: as serialisable settings.
        private sealed class SettingsRulerStorage : IRulerStorage
        {
            /// <summary>
            /// Saved starts from default settings. A test may preset it, as the zero-length test
            /// does, before a controller reads it.
            /// </summary>
            public CaptureResolutionSettings Saved = new CaptureResolutionSettings();

            public void Save(IRulerData argData, bool argIsVisible)
            {
                // The visibility flag is not part of the ruler data, so it is stored on the
                // converted settings separately.
                Saved = argData.ToSerializableSettings();
                Saved.Visibility = argIsVisible;
            }

            public (IRulerData rulerData, bool isVisible) Load() => (Saved.ToRulerData(), Saved.Visibility);

            public (IRulerData rulerData, bool isVisible) GetDefault() => (new CaptureResolutionSettings().ToRulerData(), true);
        }

        [Fact]
        public void RulerMeasuresResolutionConvertsUnitsAndIsSaved()
        {
            var storage = new SettingsRulerStorage();
            var controller = new RulerController(new RulerValidator(), storage);

            // 600 px drawn for a length of 2 in the starting unit gives 600 / 2 = 300 per inch.
            Assert.True(controller.SetNewPosition(new Point(100, 100), new Point(700, 100)));
            Assert.True(controller.SetLength(2));
            Assert.Equal(300, controller.Data.Resolution.Value);

            controller.SetResolutionUnit(LengthUnit.Centimeters);
            // Per centimetre, 300 / 2.54 is about 118.11, and the value is expected to be rounded
            // to 118.1.
            Assert.Equal(118.1, controller.Data.Resolution.Value, 6);

            controller.SetResolutionUnit(LengthUnit.Inches);
            // Back in inches, 150 per inch for a length of 2 needs a 300 px ruler. It shrinks
            // about its centre x = 400, so it now starts at 250 and ends at 550.
            Assert.True(controller.SetResolution(150));
            Assert.Equal(300, controller.Data.Ruler.Length, 6);
            Assert.Equal(new Point(250, 100), controller.Data.Ruler.StartPoint);

            // A second controller on the same storage must load the saved resolution of 150 and
            // length of 2.
            var reloaded = new RulerController(new RulerValidator(), storage);
            Assert.Equal(150, reloaded.Data.Resolution.Value);
            Assert.Equal(2, reloaded.Data.Length.Value);
        }

        [Fact]
        public void TooShortRulerAndTooLongLengthAreRefused()
        {
            var controller = new RulerController(new RulerValidator(), new SettingsRulerStorage());
            Assert.True(controller.SetNewPosition(new Point(0, 0), new Point(600, 0)));

            // A 40 px ruler is refused as too short, and the 600 px ruler stays as it was.
            Assert.False(controller.SetNewPosition(new Point(0, 0), new Point(40, 0)));
            Assert.Equal(600, controller.Data.Ruler.Length, 6);

            controller.SetLengthUnit(LengthUnit.Centimeters);
            // 300 cm is refused while 254 cm, which is 100 inches, is accepted, so the upper bound
            // lies between them.
            Assert.False(controller.SetLength(300));
            Assert.True(controller.SetLength(254));
            Assert.Equal(25.4, UnitConverter.GetLength(10, LengthUnit.Inches, LengthUnit.Centimeters), 6);
        }

        [Fact]
        public void ResolutionForAStoredZeroLengthRulerIsRefusedAndNothingIsSaved()
        {
            var storage = new SettingsRulerStorage();
            // Start and end are the same point, so the stored ruler has zero length.
            storage.Saved.StartPoint = storage.Saved.EndPoint = new Point(100, 100);
            storage.Saved.Length = 2;
            var controller = new RulerController(new RulerValidator(), storage);

            // With no length to scale from, SetResolution must return false. Both the controller's
            // data and the saved settings keep the old point, which shows nothing was written.
            Assert.False(controller.SetResolution(300));
            Assert.Equal(new Point(100, 100), controller.Data.Ruler.StartPoint);
            Assert.Equal(new Point(100, 100), storage.Saved.StartPoint);
        }
    }
}
