/*
 * Tracks which images are picked and toggles one or many at once, with argLoadedState defaulting
 * to false. An event is raised when the picks change.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Import;

public interface IPickImage
{
    bool IsPicked(IImage argImage);
    void TogglePick(IImage argImage, bool argPick, bool argLoadedState = false);
    void TogglePicks(IReadOnlyCollection<IImage> argImages, bool argPick, bool argLoadedState = false);

    event EventHandler<PickedImagesChangedEventArgs> PickedImagesChanged;
}
