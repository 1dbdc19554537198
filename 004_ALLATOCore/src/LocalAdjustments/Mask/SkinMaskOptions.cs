/*
 * Converts a skin mask selection between LocalAdjustmentsMask.SkinMaskType, the model core
 * McSkinOptions and the native IC_SkinMaskOptions by copying its eight part flags one for one.
 */
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    public static class SkinMaskOptions
    {
        /// <summary>
        /// A default SkinMaskType skips every setter, so the result is an McSkinOptions exactly as
        /// its constructor leaves it.
        /// </summary>
        public static GARTARO.ModelCoreWrapper.McSkinOptions SkinMaskTypeToMcSkinOptions(LocalAdjustmentsMask.SkinMaskType argSkinMaskType)
        {
            var ret = new GARTARO.ModelCoreWrapper.McSkinOptions();

            // skin mask type could be default value in case we want to clear all skin mask options on LaMask,
            // in that case the options will default to 0

            if(!argSkinMaskType.Equals(new LocalAdjustmentsMask.SkinMaskType()))
            {
                // Reached only for a non-default type; each part flag goes to its matching setter.
                ret.SetBody(argSkinMaskType.Body);
                ret.SetFace(argSkinMaskType.Face);
                ret.SetIrisAndPupil(argSkinMaskType.IrisAndPupil);
                ret.SetSclera(argSkinMaskType.Sclera);
                ret.SetEyebrows(argSkinMaskType.Eyebrows);
                ret.SetLips(argSkinMaskType.Lips);
                ret.SetHair(argSkinMaskType.Hair);
                ret.SetClothes(argSkinMaskType.Clothes);
            }

            return ret;
        }

        /// <summary>
        /// The reverse direction has no default-value check; every getter is read into a new
        /// SkinMaskType.
        /// </summary>
        public static LocalAdjustmentsMask.SkinMaskType McSkinOptionsToSkinMaskType(GARTARO.ModelCoreWrapper.McSkinOptions argMcSkinOptions)
        {
            return new LocalAdjustmentsMask.SkinMaskType()
            {
                Face = argMcSkinOptions.GetFace(),
                Body = argMcSkinOptions.GetBody(),
                IrisAndPupil = argMcSkinOptions.GetIrisAndPupil(),
                Sclera = argMcSkinOptions.GetSclera(),
                Eyebrows = argMcSkinOptions.GetEyebrows(),
                Hair = argMcSkinOptions.GetHair(),
                Lips = argMcSkinOptions.GetLips(),
                Clothes = argMcSkinOptions.GetClothes()
            };
        }

        /// <summary>
        /// Copies all eight flags straight into the native struct, again with no default-value
        /// check, so a default type yields a struct with each flag at its default.
        /// </summary>
        public static IC_SkinMaskOptions SkinMaskTypeToICSkinMaskOptions(LocalAdjustmentsMask.SkinMaskType argSkinMaskType)
        {
            return new IC_SkinMaskOptions()
            {
                face        = argSkinMaskType.Face,
                body        = argSkinMaskType.Body,
                irisAndPupil= argSkinMaskType.IrisAndPupil,
                sclera      = argSkinMaskType.Sclera,
                eyebrows    = argSkinMaskType.Eyebrows,
                lips        = argSkinMaskType.Lips,
                hair        = argSkinMaskType.Hair,
                clothes     = argSkinMaskType.Clothes
            };
        }
    }
}
