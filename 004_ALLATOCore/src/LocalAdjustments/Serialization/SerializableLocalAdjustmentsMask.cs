/*
 * Serializable carrier for one mask: its Guid, the AI contents that generated it, its skin options
 * and its mask handle. GetObjectData writes the first three as plain entries and the handle as a
 * byte array from SaveToBuffer. The deserializing constructor reads the entries back, turns the
 * bytes into handle entries with Load and takes the first entry's handle.
 * LocalAdjustmentsMaskSerializer.ConvertToSerializable passes name, contents and skin options to
 * SetHandleMetadata for the cloned handle. On load, the metadata from Load replaces the plain
 * entries when the two disagree.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using GARTARO.ResharperAnnotations;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;
using static ALLATO.Framework.Log;

using static ALLATO.Core.LocalAdjustments.SideCarsPersistency;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    [Serializable]
    public class SerializableLocalAdjustmentsMask : ISerializable
    {
        /// <summary>
        /// These names are the lookup keys shared by GetObjectData and the deserializing
        /// constructor; renaming any of them stops existing data from loading.
        /// </summary>
        private const string c_serializedGuidDataName = "GUID";
        private const string c_serializedGeneratedMaskContentsDataName = "GeneratedMaskContents";
        private const string c_serializedSkinMaskOptionsDataName = "SkinMaskOptions";
        private const string c_serializedMaskDataName = "SerializedMaskData";

        /// <summary>
        /// Constructor  that takes individual parts
        /// </summary>
        /// <param name="argGuid">The major guid of the mask</param>
        /// <param name="argGeneratedMaskContents">Which AI mask was used, if any</param>
        /// <param name="argSkinMaskOptions">Which AI skin mask item was used, if empty indeed</param>
        /// <param name="argHandle">The mask handle</param>
        public SerializableLocalAdjustmentsMask(Guid argGuid, LocalAdjustmentsMask.GeneratedMaskContentsType argGeneratedMaskContents, LocalAdjustmentsMask.SkinMaskType argSkinMaskOptions, [NotNull] LocalAdjustmentsMaskHandle argHandle)
        {
            Guid = argGuid;
            GeneratedMaskContents = argGeneratedMaskContents;
            SkinMaskOptions = argSkinMaskOptions;
            Handle = argHandle;
        }

        public Guid Guid { get; private set; }

        public LocalAdjustmentsMask.GeneratedMaskContentsType GeneratedMaskContents { get; private set; }

        public LocalAdjustmentsMask.SkinMaskType SkinMaskOptions { get; private set; }

        [NotNull]
        public LocalAdjustmentsMaskHandle Handle { get; private set; }

        protected SerializableLocalAdjustmentsMask(SerializationInfo argInfo, StreamingContext argContext)
        {
            // The Guid is added as a boxed Guid but read back as a string and parsed. A parse
            // result equal to Guid.Empty aborts with SerializationException.
            string guidString = argInfo.GetString(c_serializedGuidDataName);
            Guid = ImagePersistency.ParseStringAsGuid(guidString);
            if (Guid == Guid.Empty)
            {
                throw new SerializationException("Cannot deserialize Guid");
            }

            int maskContents = argInfo.GetInt32(c_serializedGeneratedMaskContentsDataName);
            // Contents are stored as an int and cast back, so the numeric values of
            // GeneratedMaskContentsType must stay stable.
            GeneratedMaskContents = (LocalAdjustmentsMask.GeneratedMaskContentsType)maskContents;

            object storedSkinMaskOptions = argInfo.GetValue(c_serializedSkinMaskOptionsDataName, typeof(LocalAdjustmentsMask.SkinMaskType));
            // A stored value that is not a SkinMaskType, such as null, falls back to
            // default(SkinMaskType).
            SkinMaskOptions = storedSkinMaskOptions is LocalAdjustmentsMask.SkinMaskType skinMaskType ? skinMaskType : default(LocalAdjustmentsMask.SkinMaskType);

            // Checking for the entry first lets its absence be logged with a specific message;
            // GetValue on an absent name would throw a generic SerializationException.
            if (!ContainsMaskData(argInfo))
            {
                Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.Masking, "Cannot create LocalAdjustmentsMask, as SerializationInfo for mask is missing");
                throw new SerializationException("Cannot deserialize LocalAdjustmentsMask");
            }

            var serializedMaskData = (byte[])argInfo.GetValue(c_serializedMaskDataName, typeof(byte[]));
            // GetObjectData writes null here when Handle is null, so such data is rejected on
            // load.
            if (serializedMaskData == null)
            {
                Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.Masking, "Mask and handle could not be retrieved when deserializing");
                throw new SerializationException("Cannot deserialize Mask and handle");
            }

            // Only the first entry returned by Load supplies the handle and its metadata.
            var handleData = Load(serializedMaskData);
            if (handleData != null && handleData.Count > 0)
            {
                var firstHandle = handleData.First().Value;
                Handle = firstHandle.Handle;

                // Handle metadata wins on a mismatch. For example, stored contents of Subject with
                // a handle reporting Skin ends with GeneratedMaskContents set to Skin, and the
                // skin options are replaced along with it.
                if (GeneratedMaskContents != firstHandle.MaskContent || !SkinMaskOptions.Equals(firstHandle.SkinMaskOptions))
                {
                    Log.LogLine(TraceLevel.Error, TraceTag.Masking, "Mask metadata mismatch detected. Using handle metadata.");
                    GeneratedMaskContents = firstHandle.MaskContent;
                    SkinMaskOptions = firstHandle.SkinMaskOptions;
                }
            }
        }

        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
        {
            try
            {
                argInfo.AddValue(c_serializedGuidDataName, Guid);

                int maskContents = (int)GeneratedMaskContents;
                argInfo.AddValue(c_serializedGeneratedMaskContentsDataName, maskContents);

                argInfo.AddValue(c_serializedSkinMaskOptionsDataName, SkinMaskOptions);

                if (Handle == null)
                {
                    argInfo.AddValue(c_serializedMaskDataName, null);
                }
                else
                {
                    // SaveToBuffer receives this object and returns a disposable buffer, which is
                    // released after ToArray copies its bytes. A null buffer stores null, which
                    // the loading constructor rejects.
                    using (var maskDataInstance = SaveToBuffer(this))
                    {
                        var maskData = maskDataInstance?.ToArray();
                        argInfo.AddValue(c_serializedMaskDataName, maskData);
                    }
                }
            }
            catch (OverflowException oex)
            {
                // Both catch blocks only log and rethrow, so a failed mask aborts the enclosing
                // serialization.
                Log.LogLineAndDebugFail("Data size of a single mask exceeded the limit of our current mask data allocation and marshal copying. Message: " + oex.Message);
                throw;
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Cant serialize LA mask: " + exception?.ToString());
                throw;
            }
        }

        /// <summary>
        /// Linear scan over the stored entries for the mask data name, stopping at the first match.
        /// </summary>
        private static bool ContainsMaskData([NotNull] SerializationInfo argInfo)
        {
            var ret = false;
            var enumerator = argInfo.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if(enumerator.Current.Name == c_serializedMaskDataName)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }
    }
}
