/*
 * Output resolution, given as a number plus its unit, with change notification through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.DestinationProcessing;

public interface IResolutionProcessingSettings : INotifyPropertyChanged
{
    double Resolution { get; set; }

    ResolutionUnit ResolutionUnit { get; set; }
}
