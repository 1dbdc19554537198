/*
 * Contract for finding an output color profile by file name and for listing the available ones.
 */
using System.Collections.Generic;

namespace ALLATO.Common.ColorProfiles
{
    public interface IOutputColorProfilesSource
    {
        OutputColorProfile GetOutputProfile(string argFileName);

        IEnumerable<OutputColorProfile> OutputProfiles { get; }
    }
}
