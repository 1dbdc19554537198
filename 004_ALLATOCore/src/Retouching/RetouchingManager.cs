/*
 * Manages face-retouching masks for image variants. It keeps one mask creator per variant in a
 * cache, renders face thumbnails, and builds masks and stray-hair maps, mostly as jobs on a
 * background action queue. All native work runs through one shared ImageCoreProcessor under a
 * lock. When a build runs for more than two seconds, VariantWorkingOnMaskGeneration names the
 * variant being worked on. SetValue parks a value in a pending dictionary and queues the mask
 * work; the dispatcher of the calling thread later assigns the masks and writes the latest parked
 * value in one undo group. Denoise changes trigger a rebuild of the band masks and the stray-hair
 * map.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ImgCore;
using ALLATO.Common;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Threading;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.Framework.Collections.Concurrent;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Drawing;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

using ALLATO.Localization;

using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Retouching;

public partial class RetouchingManager : INotifyPropertyChanged, IHandleKeyedMessage<VariantPropertyChangedMessage, string>, IHandleMessage<VariantPropertyChangedMessage>, IIdentifiable
{
    private readonly ILocalizer m_localizer;
    private readonly IVariantProcessHelper m_proxyCreator;
    private readonly Action<Action, ICoreVariant> m_scheduleRetouchingPasteWhenProxyIsReadyAction;
    private readonly Action<ICoreVariant> m_waitForFastTasksAction;

    /// <summary>
    /// The two delegates are stored as given and called by ScheduleRetouchingPasteWhenProxyIsReady
    /// and WaitForFastTasksToComplete, so the owner decides how pasting waits for proxies and how
    /// fast tasks are awaited.
    /// </summary>
    public RetouchingManager(ILocalizer argLocalizer, IVariantProcessHelper argProxyCreator,
        Action<Action, ICoreVariant> argScheduleRetouchingPasteWhenProxyIsReadyAction, Action<ICoreVariant> argWaitForFastTasksAction)
    {
        m_localizer = argLocalizer;
        m_proxyCreator = argProxyCreator;
        m_scheduleRetouchingPasteWhenProxyIsReadyAction = argScheduleRetouchingPasteWhenProxyIsReadyAction;
        m_waitForFastTasksAction = argWaitForFastTasksAction;
    }

    public ICoreVariant? m_variantWorkingOnMaskGeneration;
    /// <summary>
    /// Setting this raises PropertyChanged on whatever thread sets it. The mask builders set it
    /// from a watcher task once a build has run for two seconds, and they reset it to null when the
    /// build ends.
    /// </summary>
    public ICoreVariant? VariantWorkingOnMaskGeneration
    {
        get
        {
            return m_variantWorkingOnMaskGeneration;
        }
        set
        {
            m_variantWorkingOnMaskGeneration = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VariantWorkingOnMaskGeneration)));
        }
    }

    /// <summary>
    /// Holds values waiting for a queued mask job, keyed by target property set and property name,
    /// and guarded by locking the dictionary itself. While a key is present, later SetValue or
    /// reset calls only overwrite the stored value, and the queued job writes whatever is stored
    /// when it finishes.
    /// </summary>
    private readonly Dictionary<(IPropertySet, string), object?> m_PropertyValuesToSetWhenMaskIsCreated = new Dictionary<(IPropertySet, string), object?>();
    /// <summary>
    /// The one processor shared by every creator and mask build. It is also the lock object, so
    /// only one native retouching operation runs at a time.
    /// </summary>
    private readonly ImageCoreProcessor m_retouchingProcessor = new ImageCoreProcessor();
    private readonly Cache<ICoreVariant, RetouchingMaskCreator> m_cache = new Cache<ICoreVariant, RetouchingMaskCreator>();
    private readonly ActionQueue m_retouchingMaskCreationQueue = new ActionQueue();
    /// <summary>
    /// Maps a property name to the mask types that must exist before its value takes effect. The
    /// neck-inclusion properties list both the plain and the neck mask type. A name missing from
    /// this map needs no mask.
    /// </summary>
    private readonly Dictionary<string, IC_RetouchingMaskType[]> m_retouchingPropertyNameToMaskTypeArray = new Dictionary<string, IC_RetouchingMaskType[]>()
    {
        { "Band1CorrectionAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeT1 } },
        { "Band2CorrectionAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeT2 } },
        { "Band3CorrectionAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeT3 } },
        { "Band4CorrectionAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeT4 } },
        { "Band5CorrectionAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeT5 } },
        { nameof(CoreRetouchingLayer.BlemishRemovalAmount), new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeB } },
        { "SkinEvenAmount", new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeS } },
		{ nameof(ICoreVariant.IncludeNeckInBlemishRemoval), new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeB, IC_RetouchingMaskType.IC_RetouchingMaskTypeB2 } },
		{ nameof(ICoreVariant.IncludeNeckInSkinEvening), new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeS, IC_RetouchingMaskType.IC_RetouchingMaskTypeS2 } },
		{ nameof(CoreRetouchingLayer.StrayHairRemovalOuterAmount), new IC_RetouchingMaskType[] { IC_RetouchingMaskType.IC_RetouchingMaskTypeH } },
	};

    public event PropertyChangedEventHandler? PropertyChanged;

    public void SubscribeToDocumentMessageBus(IMessageSubscribeService argMessageBus)
    {
        // The keyed subscription, combined with KeyFilter, limits delivery to DenoiseMethod
        // changes.
        argMessageBus.Subscribe<VariantPropertyChangedMessage, string>(this);
    }

    public void UnsubscribeFromDocumentMessageBus(IMessageSubscribeService argMessageBus)
    {
        argMessageBus.Unsubscribe<VariantPropertyChangedMessage, string>(this);
    }

    /// <summary>
    /// The band mask types that are rebuilt once a denoise result becomes valid. A layer is rebuilt
    /// only for the types it already has, and in this order.
    /// </summary>
    private static readonly IC_RetouchingMaskType[] s_denoiseAwareMaskTypes =
    [
        IC_RetouchingMaskType.IC_RetouchingMaskTypeT5,
        IC_RetouchingMaskType.IC_RetouchingMaskTypeT1,
        IC_RetouchingMaskType.IC_RetouchingMaskTypeT2,
        IC_RetouchingMaskType.IC_RetouchingMaskTypeT3,
        IC_RetouchingMaskType.IC_RetouchingMaskTypeT4,
    ];

    /// <summary>
    /// A new Guid for each manager instance.
    /// </summary>
    Guid IIdentifiable.Id { get; } = Guid.NewGuid();

    IEnumerable<string> IHandleKeyedMessage<VariantPropertyChangedMessage, string>.KeyFilter { get; } =
    [
        nameof(ICoreVariant.DenoiseMethod),
    ];

    /// <summary>
    /// When a variant's DenoiseMethod changes to anything other than None, the stray-hair map is
    /// rebuilt on the calling thread, but only if stray-hair removal is enabled.
    /// </summary>
    public void Handle(VariantPropertyChangedMessage argMessage)
    {
        if (argMessage.PropertyName == nameof(ICoreVariant.DenoiseMethod) &&
            ((ICoreVariant)argMessage.Variant).DenoiseMethod != GARTARO.ModelCoreWrapper.DenoiseMethod.DenoiseMethodNone)
        {
            RegenerateStrayHairMapIfNeeded(argMessage.Variant);
        }
    }

    /// <summary>
    /// On a cache hit, the cached creator is returned without touching the processor. On a miss,
    /// the proxy is ensured first, then the creator is built under the processor lock, and whatever
    /// TryCreate returned is stored for the variant.
    /// </summary>
    public RetouchingMaskCreator? GetMaskCreator(ICoreVariant argVariant)
    {
        if (m_cache.TryGet(argVariant, false, out var existingCreator))
        {
            return existingCreator;
        }

        m_proxyCreator.CreateProxyForVariantIfNeeded(argVariant);
        lock (m_retouchingProcessor)
        {
            var creator = RetouchingMaskCreator.TryCreate(argVariant, m_retouchingProcessor);
            m_cache.Add(argVariant, creator);
            return creator;
        }
    }

    /// <summary>
    /// Renders one small Adobe RGB 1998 thumbnail per detected face in a single package run. The
    /// result is all or nothing: cancellation, a non-OK result, an error callback or any invalid
    /// bitmap gives an empty array.
    /// </summary>
    public (BitmapSource Thumbnail, McRetouchingFace Face)[] GetFaceThumbnailsInAdobe98(ICoreVariant argVariant, CancellationToken argCancellation)
    {
        if (argVariant.CoreImage is not { } image || argCancellation.IsCancellationRequested)
        {
            return [];
        }

        var creator = GetMaskCreator(argVariant);
        if (creator == null)
        {
            return [];
        }

        var settings = argVariant.GetICProcessSettings();
        // Adds a second colour profile to the settings, so the package renders into Adobe RGB
        // 1998.
        settings.colorProfileList.count = 2;
        settings.colorProfileList.profile2 = Utf8Marshaled_IC_MAX_PATH.Create(EnvironmentCommon.Default.ColorProfileLibrary.AdobeRGB1998ProfilePath);

        bool processingFailed = false;
        var faces = new List<McRetouchingFace>();
        var package = new ImageCorePackage();
        foreach (var face in creator.EnumerateFaces())
        {
            if (argCancellation.IsCancellationRequested)
            {
                return [];
            }

            faces.Add(face);
            // The face box is scaled by the raw width and height to give the crop rectangle.
            // CropScaleView makes the shorter side 64 pixels; for example, a 320×480 crop gets
            // 64/320 = 0.2.
            var cropView = face.BoundingBox.Scale(new((float)settings.imageProcessSettings.rawWidth, (float)settings.imageProcessSettings.rawHeight));
            var imageJob = new ImageCorePackage.PackageJobSettings(ref settings)
            {
                Crop = CropRectangle.FromRectangle(cropView),
                CropScale = 1f,
                CropScaleView = 64f / Math.Min(cropView.Width, cropView.Height),
            };
            // One callback is shared by every job. An error from any job sets processingFailed,
            // and a cancellation makes the callback answer abort.
            var bitmapJob = new ImageCorePackage.BitmapJob(ProcessQuality.aaHigh, null, new(), (argType, _, ref argReturnValue, _) =>
            {
                processingFailed |= argType == IC_CallbackType.cbtError;
                argReturnValue = argCancellation.IsCancellationRequested ? IC_CallbackReturnValue.cbrvAbort : IC_CallbackReturnValue.cbrvNULL;
            }, imageJob);
            package.AddJob(bitmapJob);
        }
        var result = package.Run(image.Handle, ref settings);
        if (result != IC_Result.resOK || processingFailed || argCancellation.IsCancellationRequested
            || package.BitmapJobs.Any(j => !j.ResultIsValidBitmap))
        {
            return [];
        }
        // Jobs were added in the same order as faces, so each bitmap is paired with the face at
        // its index. The deep copy produces a BitmapSource to return.
        return package.BitmapJobs.Select((j, i) => (j.Result.ToBitmapSourceDeepCopy(), faces[i])).ToArray();
    }

    /// <summary>
    /// Finds the layer whose face matches the box and builds the mask with the denoise path of that
    /// layer's parent image. The mask is then assigned to the layer. It returns resInvalidParameter
    /// when the variant has no core image, and resError when there is no layer or the mask build
    /// fails.
    /// </summary>
    public IC_Result CreateMaskAndAssign(McRetouchingFace argFace, RetouchingMaskCreator argMaskCreator, IC_RetouchingMaskType argMaskType)
    {
        if (argMaskCreator.Variant.CoreImage == null)
        {
            return IC_Result.resInvalidParameter;
        }
        var layer = argMaskCreator.Variant.RetouchingLayers.GetRetouchingLayerForFace(argFace.BoundingBox);
        if (layer == null)
        {
            Log.LogLineAndDebugFail("Error: Failed to find mask for face");
            return IC_Result.resError;
        }
        
        string? denoisePath = GetPathOfValidDenoiseOrNull(layer.ParentVariant?.CoreImage);
        var mask = CreateMask(argFace, argMaskCreator, argMaskType, denoisePath);
        if (mask == null)
        {
            Log.LogLineAndDebugFail("Failed to create retouching mask");
            return IC_Result.resError;
        }
        return layer.AssignMask(argMaskType, mask);
    }

    /// <summary>
    /// Builds one mask under the processor lock. A watcher task waits up to two seconds for the
    /// build and publishes the variant only if the build is still running then. The finally block
    /// signals the event before waiting on the watcher, so the wait returns at once. It waits
    /// before clearing the property, so a late publish cannot overwrite the null.
    /// </summary>
    public SegmentationMaskHandle? CreateMask(McRetouchingFace argFace, RetouchingMaskCreator argMaskCreator, IC_RetouchingMaskType argMaskType, string? argDenoisePath)
    {
        lock (m_retouchingProcessor)
        {
            var maskCreatedEvent = new ManualResetEventSlim();
            var task = Task.Run(() =>
            {
                const int msToWaitBeforeShowingUnblockingWindow = 2;
                if (!maskCreatedEvent.Wait(TimeSpan.FromSeconds(msToWaitBeforeShowingUnblockingWindow)))
                {
                    VariantWorkingOnMaskGeneration = argMaskCreator.Variant;
                }
            });

            try
            {
                return argMaskCreator.CreateMask(argFace, argMaskType, m_retouchingProcessor, argDenoisePath);
            }
            finally
            {
                maskCreatedEvent.Set();
                task.Wait();
                VariantWorkingOnMaskGeneration = null;
            }
        }
    }

    /// <summary>
    /// Unlike GetMaskCreator, this always builds a new creator and replaces the cached one.
    /// Regeneration uses it so that masks are computed from the current image data.
    /// </summary>
    public RetouchingMaskCreator? GetFreshMaskCreator(ICoreVariant argVariant)
    {
        m_proxyCreator.CreateProxyForVariantIfNeeded(argVariant);
        lock (m_retouchingProcessor)
        {
            var creator = RetouchingMaskCreator.TryCreate(argVariant, m_retouchingProcessor);
            m_cache.Add(argVariant, creator);
            return creator;
        }
    }

    public void ScheduleRetouchingPasteWhenProxyIsReady(Action argPasteWork, ICoreVariant argVariant)
    {
        m_scheduleRetouchingPasteWhenProxyIsReadyAction(argPasteWork, argVariant);
    }

    public void WaitForFastTasksToComplete(ICoreVariant argVariant)
    {
        m_waitForFastTasksAction?.Invoke(argVariant);
    }

    /// <summary>
    /// Checks the layer's mask at three points: before queuing, inside the queued job, and on the
    /// dispatcher before assigning. Another job may have assigned the mask in between, and an
    /// existing mask is never replaced. An out-of-range index, a layer without a face or a null
    /// creator ends the call.
    /// </summary>
    public void CreateMaskIfMissing(ICoreVariant argVariant, int argLayerIndex, IC_RetouchingMaskType argMaskType)
    {
        var layer = argVariant.RetouchingLayers?.ElementAtOrDefault(argLayerIndex);
        if (layer?.Face == null || layer.GetMaskWithType(argMaskType) != null)
        {
            return;
        }
        var maskCreator = GetMaskCreator(argVariant);
        if (maskCreator == null)
        {
            return;
        }

        // Captures the calling thread's dispatcher, so the assignment in the queued job runs back
        // on that thread.
        var mainThread = Dispatcher.CurrentDispatcher;

        m_retouchingMaskCreationQueue.AddAction(() =>
        {
            if (layer.GetMaskWithType(argMaskType) != null)
            {
                return;
            }

            var mask = CreateMask(layer.Face.Value, maskCreator, argMaskType, GetPathOfValidDenoiseOrNull(argVariant.CoreImage));
            if (mask == null)
            {
                return;
            }
            mainThread.Invoke(() =>
            {
                if (layer.GetMaskWithType(argMaskType) == null)
                {
                    layer.AssignMask(argMaskType, mask);
                }
            });
        });
    }

    /// <summary>
    /// Gives null when there are no layers or the selected index is out of range, since
    /// ElementAtOrDefault returns the default in both cases.
    /// </summary>
    public ICoreRetouchingLayer? SelectedRetouchingLayer(IRetouchingFacesViewModel argFacesViewModel)
    {
        var layers = argFacesViewModel.RetouchingLayersAdaptor.Layers;
        return layers?.ElementAtOrDefault(argFacesViewModel.RetouchingLayersAdaptor.SelectedLayerIndex);
    }

    public RetouchingMaskCreator? CreateLayersIfNeeded(IRetouchingFacesViewModel argFacesViewModel)
    {
        var variant = argFacesViewModel.Variant;
        if (variant == null)
        {
            return null;
        }
        var maskCreator = GetMaskCreator(variant);
        if (maskCreator == null)
        {
            return null;
        }
        maskCreator.CreateLayersIfNeeded();
        return maskCreator;
    }

    /// <summary>
    /// Values go to the variant unless there are at least two layers and a valid selected index.
    /// For example, with three layers and index 1 the target is layers[1], and with index -1 it is
    /// the variant.
    /// </summary>
    public IPropertySet? ResolveValueTarget(ICoreVariant argVariant)
    {
        if (argVariant == null)
        {
            return null;
        }

        var layers = argVariant.RetouchingLayers;
        if (layers == null || layers.Count <= 1)
        {
            return argVariant;
        }

        int index = layers.SelectedLayerIndex;
        if (index < 0 || index >= layers.Count)
        {
            return argVariant;
        }

        return layers[index];
    }

    /// <summary>
    /// Layers are created before the target is resolved, so a selected layer can exist when the
    /// value is written. A null variant or a null mask creator means nothing is set.
    /// </summary>
    public void SetValueOnSelectedTarget<TValue>(string argPropertyName, TValue argValue, ICoreVariant argVariant)
        where TValue : struct
    {
        if (argVariant == null)
        {
            return;
        }

        var maskCreator = GetMaskCreator(argVariant);
        if (maskCreator == null)
        {
            return;
        }

        maskCreator.CreateLayersIfNeeded();

        var target = ResolveValueTarget(argVariant);
        target?.SetValue(argPropertyName, argValue);
    }

    /// <summary>
    /// Uses the same two-second watcher as CreateMask, but the processor lock is taken inside the
    /// try block. Time spent waiting for the lock therefore counts toward the two seconds. When
    /// StrayHairMapCreator.TryCreate gives null, the early return still passes through the finally
    /// block, which clears the busy variant.
    /// </summary>
    public void CreateStrayHairMapIfNeeded(ICoreVariant argVariant)
    {
        var maskCreator = GetMaskCreator(argVariant);
        if (maskCreator is null) return;

        var creationDoneEvent = new ManualResetEventSlim();
        var task = Task.Run(() =>
        {
            const int msToWaitBeforeShowingUnblockingWindow = 2;
            if (!creationDoneEvent.Wait(TimeSpan.FromSeconds(msToWaitBeforeShowingUnblockingWindow)))
            {
                VariantWorkingOnMaskGeneration = argVariant;
            }
        });

        try
        {
            lock (m_retouchingProcessor)
            {
                var creator = StrayHairMapCreator.TryCreate(argVariant, m_retouchingProcessor, maskCreator);
                if (creator is null)
                {
                    return;
                }
                creator.CreateStrayHairMapIfNeeded();
            }
        }
        finally
        {
            creationDoneEvent.Set();
            task.Wait();
            VariantWorkingOnMaskGeneration = null;
        }
    }

    /// <summary>
    /// The value stored under the name, or null when the set is missing or lacks it.
    /// </summary>
    private static TValue? TryGetValue<TValue>(IReadOnlyPropertySet? argPropertySet, string argPropertyName) where TValue : struct
    {
        return argPropertySet != null && argPropertySet.TryGetValue(argPropertyName, out TValue value) ? value : null;
    }

    /// <summary>
    /// The selected layer's value wins. Otherwise the variant's value is used, and null when
    /// neither holds one.
    /// </summary>
    public TValue? GetValue<TValue>(string argPropertyName, IRetouchingFacesViewModel argFacesViewmodel) where TValue : struct
    {
        if (TryGetValue<TValue>(SelectedRetouchingLayer(argFacesViewmodel), argPropertyName) is { } layerValue)
        {
            return layerValue;
        }
        if (TryGetValue<TValue>(argFacesViewmodel.Variant, argPropertyName) is { } variantValue)
        {
            return variantValue;
        }
        return null;
    }

    /// <summary>
    /// Null values are routed to a reset, except for the two stray-hair amounts, which go on to the
    /// map build. Mapped properties whose masks are missing are parked and queued for mask
    /// creation. All other values are written at once. The target is argSetToReset if given,
    /// otherwise the selected layer, or the variant when all faces are selected.
    /// </summary>
    public void SetValue<TValue>(string argPropertyName, TValue argValue, IRetouchingFacesViewModel argFacesViewModel, IPropertySet? argSetToReset = null, bool argRunMaskCreationSyncForUnitTesting = false)
    {
        bool resettingInnerOfStrayHairMapFromOuterOverlap = argPropertyName is 
            nameof(ICoreRetouchingLayer.StrayHairRemovalInnerAmount) or 
            nameof(ICoreRetouchingLayer.StrayHairRemovalOuterAmount);

        if (argValue == null && !resettingInnerOfStrayHairMapFromOuterOverlap)
        {
            TryResetValue(argPropertyName, argSetToReset, argFacesViewModel);
            return;
        }

        var maskCreator = CreateLayersIfNeeded(argFacesViewModel);
        if (maskCreator == null)
        {
            return;
        }

        IPropertySet? selectedPropertySet = argSetToReset ?? (!argFacesViewModel.IsAllSelected ? (IPropertySet?)SelectedRetouchingLayer(argFacesViewModel) : argFacesViewModel.Variant);
        if (selectedPropertySet == null)
        {
            return;
        }

        // Stray-hair amounts need the stray-hair map instead of face masks. If a job is already
        // pending for this target and property, only the parked value is updated.
        if (resettingInnerOfStrayHairMapFromOuterOverlap)
        {
            lock (m_PropertyValuesToSetWhenMaskIsCreated)
            {
                if (m_PropertyValuesToSetWhenMaskIsCreated.ContainsKey((selectedPropertySet, argPropertyName)))
                {
                    m_PropertyValuesToSetWhenMaskIsCreated[(selectedPropertySet, argPropertyName)] = argValue;
                    return;
                }
            }
            CreateHairRemovalMapAsync(argFacesViewModel, selectedPropertySet, argPropertyName, argValue!, argRunMaskCreationSyncForUnitTesting);
            return;
        }

        lock (m_PropertyValuesToSetWhenMaskIsCreated)
        {
            // A job is already queued for this target and property. Replacing the parked value
            // makes that job write the newest value, so no second mask job is queued.
            if (m_PropertyValuesToSetWhenMaskIsCreated.ContainsKey((selectedPropertySet, argPropertyName)))
            {
                m_PropertyValuesToSetWhenMaskIsCreated[(selectedPropertySet, argPropertyName)] = argValue;
                return;
            }
        }

        // With all faces selected, every layer that has a face is considered. Otherwise only the
        // selected property set is, and it is cast to a layer.
        ICoreRetouchingLayer[] layersMissingMasks = argFacesViewModel.IsAllSelected
            ? (argFacesViewModel.RetouchingLayersAdaptor.Layers?.Where(l => l.Face != null).ToArray() ?? [])
            : [(ICoreRetouchingLayer)selectedPropertySet];

        var masksArray = (m_retouchingPropertyNameToMaskTypeArray.TryGetValue(argPropertyName, out var maskTypes) ? maskTypes : null) ?? [];
        bool maskRecalculationNeeded = false;

        // Toggling neck inclusion rebuilds exactly one mask type for each considered layer, even
        // if that mask exists: false gives B and true gives B2. The S and S2 branch below works
        // the same way.
        if (argPropertyName == nameof(ICoreVariant.IncludeNeckInBlemishRemoval))
        {
            masksArray = (object?)argValue is false
                ? [IC_RetouchingMaskType.IC_RetouchingMaskTypeB]
                : [IC_RetouchingMaskType.IC_RetouchingMaskTypeB2];
            maskRecalculationNeeded = true;
        }
        else if (argPropertyName == nameof(ICoreVariant.IncludeNeckInSkinEvening))
        {
            masksArray = (object?)argValue is false
                ? [IC_RetouchingMaskType.IC_RetouchingMaskTypeS]
                : [IC_RetouchingMaskType.IC_RetouchingMaskTypeS2];
            maskRecalculationNeeded = true;
        }
        else
        {
            // For other properties, only layers lacking at least one mapped mask type are kept.
            // For example, Band1CorrectionAmount needs T1; if every layer already has T1, the list
            // is empty and the value is written directly below. An unmapped property also ends
            // with an empty list.
            layersMissingMasks = masksArray.IsNullOrEmpty()
                ? []
                : [.. layersMissingMasks.Where(argLayer => masksArray.Any(argMask => argLayer.GetMaskWithType(argMask) == null))];
        }

        if (layersMissingMasks.Any())
        {
            var mainThread = Dispatcher.CurrentDispatcher;
            // The undo manager is read now from the variant, and the captured dispatcher receives
            // the final assignment.
            var undoManager = ((IUndo?)argFacesViewModel.Variant)?.UndoManager;
            
            lock (m_PropertyValuesToSetWhenMaskIsCreated)
            {
                // Parks the value before queuing, so calls made while the job runs find the key
                // and only update it.
                m_PropertyValuesToSetWhenMaskIsCreated[(selectedPropertySet, argPropertyName)] = argValue;
            }

            var recalculationAction = () =>
            {
                var calculatedMasks = new List<(ICoreRetouchingLayer, SegmentationMaskHandle, IC_RetouchingMaskType)>();
                foreach (var layer in layersMissingMasks.NoNulls())
                {
                    if (layer.Face == null)
                    {
                        continue;
                    }
                    foreach (var mask in masksArray!)
                    {
                        // Resolves B or S to the neck or plain form from the layer's own setting,
                        // falling back to the variant's. For example, base B on a layer with
                        // IncludeNeckInBlemishRemoval set to false gives B. For a neck toggle, the
                        // chosen type is built as is.
                        var layerMask = GetEffectiveMaskTypeForPropertySet(layer.ParentVariant, mask, layer);
                        if (maskRecalculationNeeded || layer.GetMaskWithType(layerMask) == null)
                        {
                            var calcMask = maskRecalculationNeeded ? mask : GetEffectiveMaskTypeForPropertySet(layer.ParentVariant, mask, layer);
                            // This holds the denoise path of the layer's parent image, which is
                            // null unless the denoise result is valid.
                            var maskType = GetPathOfValidDenoiseOrNull(layer.ParentVariant?.CoreImage);
                            var maskTask = CreateMask(layer.Face.Value, maskCreator, calcMask, maskType);
                             if (maskTask != null) 
                                calculatedMasks.Add((layer, maskTask, calcMask));
                        }
                    }
                }
                mainThread.Invoke(() =>
                {
                    // Mask assignment and the final value write share one undo group named by the
                    // localized property name, so a single undo reverts both.
                    using (undoManager.UndoGroupingKeepAllScopeSafe(m_localizer.GetValueName(argPropertyName)))
                    {
                        calculatedMasks.ForEach(maskCalculation => maskCalculation.Item1.AssignMask(maskCalculation.Item3, maskCalculation.Item2));

                        object? value;
                        lock (m_PropertyValuesToSetWhenMaskIsCreated)
                        {
                            // Reads the latest parked value, which may have been replaced or set
                            // to null since queuing, and removes the key so the next change starts
                            // a new job.
                            value = m_PropertyValuesToSetWhenMaskIsCreated[(selectedPropertySet, argPropertyName)];
                            m_PropertyValuesToSetWhenMaskIsCreated.Remove((selectedPropertySet, argPropertyName));
                        }
                        selectedPropertySet.SetValue(argPropertyName, value);
                    }
                });
            };

            // With the test flag set, the job runs on the calling thread and skips the queue.
            if (argRunMaskCreationSyncForUnitTesting)
                recalculationAction();
            else
                m_retouchingMaskCreationQueue.AddAction(recalculationAction);
        }
        else
        {
            selectedPropertySet.SetValue(argPropertyName, argValue);
        }
    }

    public bool TryResetValue(string argPropertyName, IPropertySet? argSetToReset, IRetouchingFacesViewModel argFacesViewModel)
    {
        // A variant target resets through ResetProperties, and a layer target clears its stored
        // value. Any other target, including null, returns false.
        switch (argSetToReset ?? (!argFacesViewModel.IsAllSelected ? (IPropertySet?)SelectedRetouchingLayer(argFacesViewModel) : argFacesViewModel.Variant))
        {
            case ICoreVariant variant:
                return TryResetVariantValues(argPropertyName, variant);
            case CoreRetouchingLayer retouchingLayer:
                return TryResetRetouchingLayerValues(argPropertyName, retouchingLayer);
        }
        return false;
    }

    public bool TryResetVariantValues(string argPropertyName, ICoreVariant argVariant)
    {
        // Always reports success; whether anything changed is not checked.
        argVariant.ResetProperties(argPropertyName, true);
        return true;
    }

    public void TryResetAllRetouchingLayerValues(string argPropertyName, IRetouchingFacesViewModel argFacesViewModel, ICoreVariant? argVariant)
    {
        if (argVariant == null)
        {
            return;
        }
        foreach (var layer in argVariant.RetouchingLayers!)
        {
            TryResetRetouchingLayerValues(argPropertyName, layer);
        }
    }

    /// <summary>
    /// If a job is pending, the parked value is set to null, so the job clears the property after
    /// its masks are built. Otherwise the layer value is cleared, and false is returned when it
    /// held no value.
    /// </summary>
    private bool TryResetRetouchingLayerValues(string argPropertyName, CoreRetouchingLayer argRetouchingLayer)
    {
        lock (m_PropertyValuesToSetWhenMaskIsCreated)
        {
            if (m_PropertyValuesToSetWhenMaskIsCreated.ContainsKey((argRetouchingLayer, argPropertyName)))
            {
                m_PropertyValuesToSetWhenMaskIsCreated[(argRetouchingLayer, argPropertyName)] = null;
                return true;
            }
        }

        if (argRetouchingLayer.GetValue<object?>(argPropertyName, null) == null)
        {
            return false;
        }
        argRetouchingLayer.SetValue<object?>(argPropertyName, null);
        return true;
    }

    /// <summary>
    /// Parks the value, then queues a job that builds the stray-hair map and writes the latest
    /// parked value on the captured dispatcher. With no variant or no core image, the call returns
    /// before parking, and the value is not applied.
    /// </summary>
    private void CreateHairRemovalMapAsync(IRetouchingFacesViewModel argFacesViewModel, IPropertySet argPropertySet, string argPropertyName, object argValue, bool argRunSyncForUnitTesting)
    {
        var mainThread = Dispatcher.CurrentDispatcher;
        var variant = argFacesViewModel.Variant;
        if (variant == null)
        {
            return;
        }

        if (variant.CoreImage == null)
        {
            return;
        }

        lock (m_PropertyValuesToSetWhenMaskIsCreated)
        {
            m_PropertyValuesToSetWhenMaskIsCreated[(argPropertySet, argPropertyName)] = argValue;
        }

        var recalculationAction = () =>
        {
            CreateStrayHairMapIfNeeded(variant);
            
            mainThread.Invoke(() =>
            {
                object? value;
                lock (m_PropertyValuesToSetWhenMaskIsCreated)
                {
                    value = m_PropertyValuesToSetWhenMaskIsCreated[(argPropertySet, argPropertyName)];
                    m_PropertyValuesToSetWhenMaskIsCreated.Remove((argPropertySet, argPropertyName));
                }
                argPropertySet.SetValue(argPropertyName, value);
            });
        };

        if (argRunSyncForUnitTesting)
            recalculationAction();
        else
            m_retouchingMaskCreationQueue.AddAction(recalculationAction);
    }

    /// <summary>
    /// Maps the B or B2 base to B2 when the neck is included and to B otherwise, and does the same
    /// for S and S2. Any other type, or a null property set, passes through unchanged.
    /// </summary>
    internal IC_RetouchingMaskType GetEffectiveMaskTypeForPropertySet(ICoreVariant? argVariant, IC_RetouchingMaskType argBaseMaskType, IPropertySet? argPropertySet)
    {
        // If there is no PropertySet context, just return the base type
        if (argPropertySet == null)
            return argBaseMaskType;

        switch (argBaseMaskType)
        {
            case IC_RetouchingMaskType.IC_RetouchingMaskTypeB:
            case IC_RetouchingMaskType.IC_RetouchingMaskTypeB2:
                // Check layer-specific override first, fallback to variant setting
                bool includeBlemish = TryGetValue<bool>(argPropertySet, nameof(ICoreVariant.IncludeNeckInBlemishRemoval))
                                      ?? argVariant?.GetValue<bool>(nameof(ICoreVariant.IncludeNeckInBlemishRemoval)) 
                                      ?? true;
                
                return includeBlemish ? IC_RetouchingMaskType.IC_RetouchingMaskTypeB2 : IC_RetouchingMaskType.IC_RetouchingMaskTypeB;

            case IC_RetouchingMaskType.IC_RetouchingMaskTypeS:
            case IC_RetouchingMaskType.IC_RetouchingMaskTypeS2:
                // Check layer-specific override first, fallback to variant setting
                bool includeEvening = TryGetValue<bool>(argPropertySet, nameof(ICoreVariant.IncludeNeckInSkinEvening))
                                      ?? argVariant?.GetValue<bool>(nameof(ICoreVariant.IncludeNeckInSkinEvening)) 
                                      ?? true;

                return includeEvening ? IC_RetouchingMaskType.IC_RetouchingMaskTypeS2 : IC_RetouchingMaskType.IC_RetouchingMaskTypeS;
        }
        return argBaseMaskType;
    }

    /// <summary>
    /// Gives the denoise file path only when an image exists and IsDenoiseValid reports resOK.
    /// Otherwise mask builders work without denoise data.
    /// </summary>
    public static string? GetPathOfValidDenoiseOrNull(ICoreImage? argImage)
    {
        if (argImage == null)
        {
            return null;
        }
        if (argImage.IsDenoiseValid() != IC_Result.resOK)
        {
            return null;
        }
        return argImage.DenoisePath;
    }

    /// <summary>
    /// Picks the variants of this image file that already have a band mask or have stray-hair
    /// removal enabled. One queued job processes them all, using a fresh creator for each variant,
    /// rebuilding only the band masks that exist and then the stray-hair map. An exception is
    /// logged per variant, so the remaining variants still run.
    /// </summary>
    public void RegenerateDenoiseAwareMasks(string argImageFullpathFileName, IBriviVelDocument argDocument)
    {
        var variantsToRegenerate = argDocument
            .GetImage(argImageFullpathFileName)
            ?.Variants
            .Where(v => PathHelper.PathEquals(((ICoreImage)v.Image).FullpathFilename, argImageFullpathFileName)
                        && (((ICoreVariant)v).RetouchingLayers?.Any(l => s_denoiseAwareMaskTypes.Any(m => l.GetMaskWithType(m) is not null)) == true
                            || HasStrayHairEnabled(v)))
            .ToList();
        if (variantsToRegenerate == null || variantsToRegenerate.Count == 0)
        {
            return;
        }

        m_retouchingMaskCreationQueue.AddAction(() =>
        {
            foreach (var variant in variantsToRegenerate)
            {
                try
                {
                    var maskCreator = GetFreshMaskCreator(variant);
                    if (maskCreator == null)
                    {
                        Log.LogLineAndDebugFail($"Failed to get fresh mask creator for {((ICoreVariant)variant).CoreImage?.FileName} at RegenerateDenoiseAwareMasks");
                        continue;
                    }

                    foreach (var layer in ((ICoreVariant)variant).RetouchingLayers)
                    {
                        if (layer.Face == null)
                            continue;

                        foreach (var maskType in s_denoiseAwareMaskTypes)
                        {
                            if (layer.GetMaskWithType(maskType) == null)
                                continue;

                            var result = CreateMaskAndAssign(layer.Face.Value, maskCreator, maskType);
                            if (result != IC_Result.resOK)
                            {
                                Log.LogLineAndDebugFail($"Failed to regenerate {maskType} mask for {((ICoreVariant)variant).CoreImage?.FileName} after denoise ready. Result: {result}");
                            }
                        }
                    }

                    RegenerateStrayHairMapIfNeeded(variant);
                }
                catch (Exception exception)
                {
                    Log.LogExceptionAndDebugFailApplication(exception, $"Exception regenerating denoise-aware retouching masks for {argImageFullpathFileName}");
                }
            }
        });
    }

    /// <summary>
    /// After the map is rebuilt, a property change is raised for the inner amount with the same old
    /// and new value, so listeners refresh without the setting changing.
    /// </summary>
    private void RegenerateStrayHairMapIfNeeded(IVariant argVariant)
    {
        if (HasStrayHairEnabled(argVariant))
        {
            CreateStrayHairMapIfNeeded(argVariant);
            ((ICoreVariant)argVariant).Settings.TriggerPropertyChangedEvent(new ChangeDescriptor(nameof(ICoreVariant.StrayHairRemovalInnerAmount), ((ICoreVariant)argVariant).StrayHairRemovalInnerAmount, ((ICoreVariant)argVariant).StrayHairRemovalInnerAmount));
        }
    }

    /// <summary>
    /// Enabled when either the inner or the outer amount is above zero.
    /// </summary>
    private static bool HasStrayHairEnabled(IVariant argVariant)
    {
        var coreVariant = (ICoreVariant)argVariant;
        return coreVariant.StrayHairRemovalInnerAmount > 0 || coreVariant.StrayHairRemovalOuterAmount > 0;
    }
}
