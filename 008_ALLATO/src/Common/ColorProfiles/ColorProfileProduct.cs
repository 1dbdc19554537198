using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// The input profiles and film curves that the colour profile library holds for one camera product.
    /// </summary>
    public class ColorProfileProduct
    {
        public ColorProfileProduct(string argId)
        {
            Id = argId;
        }

        public string Id { get; }

        public List<InputColorProfile> ColorProfiles { get; } = new List<InputColorProfile>();

        public List<FilmCurve> FilmCurves { get; } = new List<FilmCurve>();

        /// <summary>
        /// The profiles the licence in force lets be used: cultural heritage profiles belong to the
        /// Cultural Heritage edition, which no licence held here grants.
        /// </summary>
        public IEnumerable<InputColorProfile> ColorProfilesRespectingLicense => ColorProfiles.Where(p => !p.IsCulturalHeritageColorProfile);
    }
}
