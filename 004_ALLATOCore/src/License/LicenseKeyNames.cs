/*
 * Maps edition identifiers to the display names shown for a license. Several identifiers share one
 * display name, so a name cannot be traced back to a single identifier. The fields are static
 * strings that are neither const nor readonly, so any code can assign them at run time.
 */
namespace ALLATO.Core.License;

public static class LicenseKeyNames
{
    /// <summary>
    /// This value equals EDITION_12_CO_PRO and EDITION_14_CO_PRO; likewise EDITION_10_CO_LE,
    /// EDITION_13_CO_LE and EDITION_15_CO share a single name.
    /// </summary>
    public static string BRIVIVEL_PRO = "BriviVel Pro";
    public static string EDITION_02_CO_LE_WIN = "BriviVel Express for Windows";
    public static string EDITION_03_CO_LEGACY = "BriviVel Legacy";
    public static string EDITION_04_CO_DSLR_REBEL = "BriviVel DSLR Rebel Edition for Windows";
    public static string EDITION_05_CO_SE_MAC = "BriviVel SE for Macintosh";
    public static string EDITION_06_CO_SE_WIN = "BriviVel SE for Windows";
    public static string EDITION_07_CO_PORTRAIT_ONE = "BriviVel with Portrait One";
    public static string EDITION_08_CO_DB = "BriviVel for Northwind";
    public static string EDITION_09_CO_LE_MAC = "BriviVel Express for Macintosh";
    public static string EDITION_10_CO_LE = "BriviVel Express";
    public static string EDITION_11_CO_CH = "BriviVel Cultural Heritage";
    public static string EDITION_12_CO_PRO = "BriviVel Pro";
    public static string EDITION_13_CO_LE = "BriviVel Express";
    public static string EDITION_14_CO_PRO = "BriviVel Pro";
    public static string EDITION_15_CO = "BriviVel Express";
    public static string EDITION_17_CO_PRO_SONY = "BriviVel (for Sony)";
    public static string EDITION_18_CO_ENTERPRISE = "BriviVel Enterprise";
    public static string EDITION_19_CO_PRO_FUJIFILM = "BriviVel Fujifilm";
    public static string BRIVIVEL_EXPRESS_FUJIFILM = "BriviVel Express Fujifilm";
    public static string BRIVIVEL_EXPRESS_SONY = "BriviVel Express (for Sony)";
    public static string BRIVIVEL_EXPRESS_NIKON = "BriviVel Express (for Nikon)";
    public static string BRIVIVEL_PRO_NIKON = "BriviVel (for Nikon)";
    public static string BRIVIVEL_FUJIFILM_RAW_CONVERTER = "FUJIFILM RAW Converter";
    public static string BRIVIVEL_STUDIO = "BriviVel Studio";
    public static string BRIVIVEL_STUDIO_ENTERPRISE = "BriviVel Studio Enterprise";
}
