using System;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Identifies a side car of a variant (an LCC or ICC profile) by its persistable id, which is
    /// also the file name the side car is stored under. Two ids are equal when their names are.
    /// </summary>
    public sealed class McSideCarID : IEquatable<McSideCarID>
    {
        public McSideCarID(string argFileName)
        {
            FileName = argFileName ?? string.Empty;
        }

        public string FileName { get; }

        public bool Equals(McSideCarID argOther)
        {
            return argOther != null && string.Equals(FileName, argOther.FileName, StringComparison.Ordinal);
        }

        public override bool Equals(object argObj)
        {
            return Equals(argObj as McSideCarID);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(FileName);
        }

        public override string ToString()
        {
            return FileName;
        }
    }
}
