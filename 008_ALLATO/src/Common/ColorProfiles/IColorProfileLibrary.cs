namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// The colour profile library as adjustments and recipes use it: film curves by file name and
    /// the profiles and curves of a camera product.
    /// </summary>
    public interface IColorProfileLibrary
    {
        /// <summary>
        /// Returns the film curve with this file name, or null when the library holds none.
        /// </summary>
        FilmCurve GetFilmCurve(string argFileName);

        /// <summary>
        /// Returns the product with this ID, or null when the library holds nothing for it.
        /// </summary>
        ColorProfileProduct GetProductFromID(string argProductId);
    }
}
