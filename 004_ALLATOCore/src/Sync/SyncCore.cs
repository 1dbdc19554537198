/*
 * Declares the P/Invoke surface of SyncCoreIntegration.dll: the callback delegate types through
 * which the native sync core reaches into the managed model, and the entry points the app calls.
 * SyncCoreInitialize receives app-wide host services: main-queue dispatch, timers, a user agent
 * and an error logger. SyncCoreCreate receives a document's paths and identity plus 47 model
 * callbacks, and returns an IntPtr handle. The change-reporting and state calls below take a
 * handle of that kind, and SyncCoreDelete takes it back. Model objects cross the boundary only as
 * opaque IntPtr identifiers, and UUIDs cross as strings.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ALLATO.Core.Sync
{
    public static class SyncCore
    {
		/// <summary>
		/// These host-service delegate types are handed to SyncCoreInitialize. The completion and
		/// timer callbacks come from the core and each take a single IntPtr context.
		/// </summary>
		public delegate void GeneralCallbackFnType(IntPtr argContext);
		public delegate void MainQueueDispatcherCompletionFnType(IntPtr argContext);
		public delegate void MainQueueDispatcherFnType(IntPtr argThis, IntPtr argContext, bool argAsync, MainQueueDispatcherCompletionFnType argCompletion);

		/// <summary>
		/// The IntPtr returned here identifies the new timer, and the cancel and release delegates
		/// take that same value as argTimer. argIntervalMs is in milliseconds, and argRepeats
		/// selects a repeating or one-shot timer.
		/// </summary>
		public delegate IntPtr TimerCreateFnType(IntPtr argThis, bool argRepeats, long argIntervalMs, GeneralCallbackFnType argCallback, IntPtr argContext);
		public delegate void TimerCancelFnType(IntPtr argThis, IntPtr argTimer);
		public delegate void TimerReleaseFnType(IntPtr argThis, IntPtr argTimer);

		/// <summary>
		/// The core supplies this delegate as the completion argument of GetAuthTokenFnType. The
		/// attribute makes it cdecl with UTF-16 strings, so calling it passes the token, e-mail and
		/// profile id as wide strings together with an error flag.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public delegate void AuthenticationTokenProviderCompletionFnType(IntPtr argContext, string argToken, string argEmail, string argProfileId, bool argError);
		public delegate void GetAuthTokenFnType(IntPtr argThis, IntPtr argContext, AuthenticationTokenProviderCompletionFnType argCompletion);

		/// <summary>
		/// The model callbacks for SyncCoreCreate start here. Every one takes an IntPtr argThis
		/// first and refers to collections, images, variants and lists only through IntPtr
		/// identifiers.
		/// </summary>
		public delegate IntPtr GetCollectionForUUIDFnType(IntPtr argThis, string argCollectionUUID);
		public delegate IntPtr GetImageForUUIDFnType(IntPtr argThis, string argImageUUID);

		public delegate void DeleteCollectionFnType(IntPtr argThis, IntPtr argCollectionIdentifier); // void operate on the model collection implementing ICloudCollection
		/// <summary>
		/// The cdecl and UTF-16 attribute governs how argPath arrives from the core. The returned
		/// IntPtr is the identifier the core then uses for that image.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public delegate IntPtr CreateImageFnType(IntPtr argThis, IntPtr argMcImage, string argPath); // create the model image and return it after being added to the model
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public delegate IntPtr CreateCloudCollectionFnType(IntPtr argThis, string argCollectionName, string argCollectionUUID); // returns the model collection

		/// <summary>
		/// A list identifier returned here is read through the count and at-index collection-list
		/// callbacks, and it is handed back through ReleaseCollectionListFnType.
		/// </summary>
		public delegate IntPtr GetCollectionListFnType(IntPtr argThis); // returns the model's icloudcollections collection (of collections)
		public delegate void ReleaseCollectionFnType(IntPtr argThis, IntPtr argCollectionIdentifier);
		
		public delegate void AddVariantToCollectionFnType(IntPtr argThis, IntPtr argCollectionIdentifier, IntPtr argVariantIdentifier);
		/// <summary>
		/// With a BStr return, the marshaller allocates a new BSTR from the returned managed
		/// string, and the native caller owns freeing it. The same rule holds for each
		/// BStr-returning delegate below.
		/// </summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		public delegate string GetCollectionUUIDFnType(IntPtr argThis, IntPtr argCollectionIdentifier);
		public delegate IntPtr GetImageInCollectionForUUIDFnType(IntPtr argThis, IntPtr argCollectionIdentifier, string argImageUUID);
		public delegate IntPtr GetVariantInCollectionForUUIDFnType(IntPtr argThis, IntPtr argCollectionIdentifier, string argVariantUUID);
		public delegate void RemoveVariantFromCollectionWithUUIDFnType(IntPtr argThis, IntPtr argCollectioIdentifier, string argVariantUUID);
		/// <summary>
		/// Delegate bool results use the default marshalling, a four-byte Win32 BOOL.
		/// </summary>
		public delegate bool IsCloudCollectionFnType(IntPtr argThis, IntPtr argCollectionIdentifier);
		public delegate IntPtr GetCollectionImageListFnType(IntPtr argThis, IntPtr argCollectioIdentifier);
		public delegate IntPtr GetCollectionVariantListFnType(IntPtr argThis, IntPtr argCollectioIdentifier);

		public delegate void OnCollectionCreatedFnType(IntPtr argThis, string argContextUUID, IntPtr argCollectionIdentifier);
		public delegate void ReleaseImageFnType(IntPtr argThis, IntPtr argImageIdentifier);
		public delegate IntPtr GetVariantInImageForUUIDFnType(IntPtr argThis, IntPtr argImageIdentifier, string argVariantUUID);
		public delegate IntPtr CreateVariantInImageFnType(IntPtr argThis, IntPtr argImageIdentifier, IntPtr argMcVariant);
		public delegate IntPtr GetModelCoreImageFnType(IntPtr argThis, IntPtr argImageIdentifier);

		/// <summary>
		/// This signature is shared by seven SyncCoreCreate callbacks, one each for the image file
		/// path and for the current, cloud and local proxy and focus-mask paths.
		/// </summary>
		[return:MarshalAs(UnmanagedType.BStr)]
		public delegate string GetFilePathFnType(IntPtr argThis, IntPtr argImageIdentifier); // some overlaps to ICoreImage[File]
		public delegate bool ImageBelongsToCloudCollection(IntPtr argThis, IntPtr argImageIdentifier);
		[return:MarshalAs(UnmanagedType.BStr)]
		public delegate string GetImageUUIDFnType(IntPtr argThis, IntPtr argImageIdentifier);
		public delegate void ImageProxyDownloadDidFinishFnType(IntPtr argThis, IntPtr argImageIdentifier);
		[return: MarshalAs(UnmanagedType.BStr)]
		public delegate string GetImageUUIDForVariantFnType(IntPtr argThis, IntPtr argVariantIdentifier);

		public delegate void ReleaseVariantFnType(IntPtr argThis, IntPtr argVariantIdentifier);
		public delegate bool UpdateVariantFnType(IntPtr argThis, IntPtr argVariantIdentifier, IntPtr argMcVariant);
		public delegate IntPtr GetModelCoreVariantFnType(IntPtr argThis, IntPtr argVariantIdentifier);
		[return:MarshalAs(UnmanagedType.BStr)]
		public delegate string GetVariantUUIDFnType(IntPtr argThis, IntPtr argVariantIdentifier);
		public delegate void ReleaseModelCoreImageFnType(IntPtr argThis, IntPtr argImageIdentifier);
		public delegate void ReleaseModelCoreVariantFnType(IntPtr argThis, IntPtr argVariantIdentifier);

		/// <summary>
		/// Collection, image and variant lists follow one pattern. The count callback returns a
		/// long, the at-index callback takes a long index and returns an item identifier, and the
		/// release callback gives the list identifier back.
		/// </summary>
		public delegate void ReleaseCollectionListFnType(IntPtr argThis, IntPtr argCollectionListIdentifier);
		public delegate long GetCollectionCountInListFnType(IntPtr argThis, IntPtr argCollectionListIdentifier);
		public delegate IntPtr GetCollectionAtIndexInListFnType(IntPtr argThis, IntPtr argCollectionListIdentifier, long argIndex);

		public delegate void ReleaseImageListFnType(IntPtr argThis, IntPtr argImageListIdentifier);
		public delegate long GetImageCountInListFnType(IntPtr argThis, IntPtr argImageListIdentifier);
		public delegate IntPtr GetImageAtIndexInListFnType(IntPtr argThis, IntPtr argImageListIdentifier, long argIndex);

		public delegate void ReleaseVariantListFnType(IntPtr argThis, IntPtr argVariantListIdentifier);
		public delegate long GetVariantCountInListFnType(IntPtr argThis, IntPtr argVariantListIdentifier);
		public delegate IntPtr GetVariantAtIndexInListFnType(IntPtr argThis, IntPtr argVariantListIdentifier, long argIndex);

		/// <summary>
		/// This is the app-wide setup. Its strings marshal as UTF-16 because of CharSet.Unicode.
		/// Any delegate instance passed here that the native side may call later must stay
		/// referenced from managed code for that whole time; otherwise the garbage collector can
		/// reclaim it and the native call lands on a freed thunk.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreInitialize", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        public static extern void SyncCoreInitialize(IntPtr argThisIdentifier,
													string argLogeFilePath,
													MainQueueDispatcherFnType argMainQueueDispatcher,
													TimerCreateFnType argTimerCreateFn,
													TimerReleaseFnType argTimerReleaseFn,
													TimerCancelFnType argTimerCancelFn,
													string argUserAgent,
													ErrorLoggerCallback callbackPointer); // some app instance-wide initialization
		
		/// <summary>
		/// Builds the per-document core and returns its handle. Arguments bind by position, so this
		/// parameter order must match the native SyncCoreCreate exactly. All 47 callback delegates
		/// fall under the same keep-alive rule as those passed to SyncCoreInitialize.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreCreate", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr SyncCoreCreate(IntPtr self,
													string subscriberUUID,
													string documentFilePath,
													string profileId,
													string originalsPath,
													GetAuthTokenFnType authenticationTokenProvider, // get a new token for this document
													GetCollectionForUUIDFnType getCollectionForUUID, // given a collection UUID, should return existing CloudCore::Collection or create one
													GetImageForUUIDFnType getImageForUUID,
													DeleteCollectionFnType deleteCollection,
													CreateImageFnType createImage,
													CreateCloudCollectionFnType createCloudCollection,
													GetCollectionListFnType getCollectionList, // returns all the model's collections that implement ICloudCollection (all existing icloud collections)
													ReleaseCollectionFnType releaseCollection,
													AddVariantToCollectionFnType addVariantToCollection,
													GetCollectionUUIDFnType getCollectionUUID,
													GetImageInCollectionForUUIDFnType getImageInCollectionForUUID,
													GetVariantInCollectionForUUIDFnType getVariantInCollectionForUUID,
													RemoveVariantFromCollectionWithUUIDFnType removeVariantFromCollectionWithUUID,
													IsCloudCollectionFnType isCloudCollection,
													GetCollectionImageListFnType getCollectionImageList,
													GetCollectionVariantListFnType getCollectionVariantList,
													OnCollectionCreatedFnType onCollectionCreated,
													ReleaseImageFnType releaseImage,
													GetVariantInImageForUUIDFnType getVariantInImageForUUID,
													CreateVariantInImageFnType createVariantInImage,
													GetModelCoreImageFnType getModelCoreImage,
													GetFilePathFnType getImageFilePath,
													GetFilePathFnType getCurrentProxyFilePath,
													GetFilePathFnType getCloudProxyFilePath,
													GetFilePathFnType getLocalProxyFilePath,
													GetFilePathFnType getCurrentFocusMaskFilePath,
													GetFilePathFnType getCloudFocusMaskFilePath,
													GetFilePathFnType getLocalFocusMaskFilePath,
													ImageBelongsToCloudCollection imageBelongsToCloudCollection,
													GetImageUUIDFnType getImageUUID,
													ImageProxyDownloadDidFinishFnType imageProxyDownloadDidFinish,
													GetImageUUIDForVariantFnType getImageUUIDForVariant,
													ReleaseVariantFnType releaseVariant,
													UpdateVariantFnType updateVariant,
													GetModelCoreVariantFnType getModelCoreVariant,
													GetVariantUUIDFnType getVariantUUID,
													ReleaseModelCoreImageFnType releaseModelCoreImage,
													ReleaseModelCoreVariantFnType releaseModelCoreVariant,
													ReleaseCollectionListFnType releaseCollectionList,
													GetCollectionCountInListFnType getCollectionCountInList,
													GetCollectionAtIndexInListFnType getCollectionAtIndexInList,
													ReleaseImageListFnType releaseImageList,
													GetImageCountInListFnType getImageCountInList,
													GetImageAtIndexInListFnType getImageAtIndexInList,
													ReleaseVariantListFnType releaseVariantList,
													GetVariantCountInListFnType getVariantCountInList,
													GetVariantAtIndexInListFnType getVariantAtIndexInList);

		/// <summary>
		/// SyncCoreDelete takes a handle that SyncCoreCreate returned. SyncCoreDeinitialize takes
		/// no arguments.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreDelete", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreDelete(IntPtr argSyncCore);
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreDeinitialize", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreDeinitialize();

		/// <summary>
		/// No CharSet is given here, so both UUID strings marshal with the DllImport default, ANSI.
		/// VariantObserver calls this with a cloud collection UUID and a variant UUID.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreVariantChangeHandler", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreVariantChangeHandler(IntPtr argSyncCore, string argCollectionUUID, string argVariantUUID); // SyncCore evaluates the need for actions
		/// <summary>
		/// CollectionObserver calls this with the collection UUID formatted by Guid.ToString, again
		/// as an ANSI string.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreCollectionDidChange", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreCollectionDidChange(IntPtr argSyncCore, string argCollectionUUID);
		/// <summary>
		/// The bool result uses the default four-byte Win32 BOOL marshalling.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreIsApplyingSyncChange", CallingConvention=CallingConvention.Cdecl)]
		public static extern bool SyncCoreIsApplyingSyncChange(IntPtr argSyncCoreHandle);

		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreGetSyncState", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr SyncCoreGetSyncState(IntPtr argSyncCoreHandle);
		/// <summary>
		/// The pointer from SyncCoreGetAppState is the one SyncCoreAppStateGetQuotaErrorWasNotified
		/// reads and SyncCoreAppStateRelease takes back.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreGetAppState", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr SyncCoreGetAppState();
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreAppStateRelease", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreAppStateRelease(IntPtr syncAppState);
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreAppStateGetQuotaErrorWasNotified", CallingConvention=CallingConvention.Cdecl)]
		public static extern bool SyncCoreAppStateGetQuotaErrorWasNotified(IntPtr syncAppState);

		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreGetSyncManager", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr SyncCoreGetSyncManager(IntPtr argSyncCoreHandle);


		/// <summary>
		/// This import is private, so OpenPurchaseUrl is its only caller.
		/// </summary>
		[DllImport("SyncCoreIntegration.dll", EntryPoint="COSyncCoreGetPurchaseURL", CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr COSyncCoreGetPurchaseURL();
		[DllImport("SyncCoreIntegration.dll", EntryPoint="SyncCoreRemoveRawsFromCloud", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SyncCoreRemoveRawsFromCloud(IntPtr argSyncCoreHandle);

		/// <summary>
		/// Reads the returned pointer as a null-terminated ANSI string. Marshal.PtrToStringAnsi
		/// yields null for a zero pointer, and in that case nothing is opened. UseShellExecute
		/// hands the URL to the shell, so the system's default handler for the URL opens it instead
		/// of it being started as an executable path.
		/// </summary>
		public static void OpenPurchaseUrl()
		{
			var strPtr = COSyncCoreGetPurchaseURL();
			var url    = Marshal.PtrToStringAnsi(strPtr);

			if (url != null)
			{
				var psi = new ProcessStartInfo(url)
				{
					UseShellExecute = true
				};
				Process.Start(psi);
			}
		}

		/// <summary>
		/// The core calls this logger with a localizable message string, so the instance passed to
		/// SyncCoreInitialize must stay referenced like the other callbacks.
		/// </summary>
		public delegate void ErrorLoggerCallback(string localizableString); 
    }
}
