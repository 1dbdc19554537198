/*
 * Generates a minimal ICC profile in memory and checks that ImageCoreColorProfile reads its class,
 * colour space and description from a file, and that a profile made from it under a new name keeps
 * the colour space and carries that name.
 */
using System;
using System.IO;
using System.Text;
using ALLATO.Common.ImageCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class ImageCoreColorProfileTests
    {
        /// <summary>
        /// A version 2 RGB display profile whose only tag is its description.
        /// </summary>
        internal static byte[] Profile(string argDescription)
        {
            var text = Encoding.ASCII.GetBytes(argDescription + "\0");
            // Size is 144 bytes of header and one-entry tag table, then 12 bytes of tag type,
            // reserved and length fields, then the text; for "Studio", 7 bytes with its
            // terminating zero, that is 144 + 12 + 7 = 163.
            var bytes = new byte[144 + 12 + text.Length];
            // Writes a 32-bit value most significant byte first, the big-endian order ICC profiles
            // use.
            void Put(int argOffset, uint argValue)
            {
                bytes[argOffset] = (byte)(argValue >> 24);
                bytes[argOffset + 1] = (byte)(argValue >> 16);
                bytes[argOffset + 2] = (byte)(argValue >> 8);
                bytes[argOffset + 3] = (byte)argValue;
            }
            Put(0, (uint)bytes.Length);
            Put(12, 0x6D6E7472); // 'mntr'
            Put(16, 0x52474220); // 'RGB '
            Put(36, 0x61637370); // 'acsp'
            // One tag: its signature follows, then the offset of its data (144) and the data's
            // size.
            Put(128, 1);
            Put(132, 0x64657363); // 'desc'
            Put(136, 144);
            Put(140, (uint)(12 + text.Length));
            Put(144, 0x64657363);
            Put(152, (uint)text.Length);
            Array.Copy(text, 0, bytes, 156, text.Length);
            return bytes;
        }

        [Fact]
        public void ProfileIsReadAndSavedUnderANewName()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".icc");
            var renamedPath = Path.ChangeExtension(path, ".new.icc");
            try
            {
                File.WriteAllBytes(path, Profile("Studio RGB"));
                using (var profile = new ImageCoreColorProfile(path))
                {
                    Assert.True(profile.IsValid);
                    Assert.Equal(ProfileColorSpace.RGB, profile.ProfileType);
                    Assert.Equal(ImgCore.ColorProfileClass.Monitor, profile.Class);
                    Assert.Equal("Studio RGB", profile.Name);
                }

                // The correction list holds only default-valued entries, so the check is on the
                // name and colour space of the result, not on any edit.
                var corrections = new ImgCore.OC_ColorCorrectionList { corrections = new ImgCore.OC_ColorCorrection[32] };
                File.WriteAllBytes(renamedPath, ImageCoreColorProfile.MakeNewProfileWithColorEditsApplied(path, corrections, "Studio RGB edited"));
                using (var renamed = new ImageCoreColorProfile(renamedPath))
                {
                    Assert.Equal("Studio RGB edited", renamed.Name);
                    Assert.Equal(ProfileColorSpace.RGB, renamed.ProfileType);
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(renamedPath);
            }
        }
    }
}
