/*
 * Reads BIOS details from WMI once, in the constructor, and exposes them through public fields
 * that GetInfo later writes into a caller's StringBuilder. The constructor queries every
 * Win32_BIOS instance. Each instance flagged PrimaryBIOS fills the manufacturer, name, version,
 * release date and feature list, while the SMBIOS fields are read from every instance, so the last
 * one enumerated decides them. Each property read has its own catch, so one missing or malformed
 * value falls back to Unknown or an empty string without losing the rest. ReturnBiosFeature turns
 * the numeric characteristic codes into text.
 */
using System;
using System.Management;
using System.Collections.ObjectModel;
using System.Text;

namespace SysInfo
{
    /// <summary>
    /// A summary description for BIOSInfo.
    /// </summary>
    public class BiosInfo
    {
        #region members
        /// <summary>
        /// Holds one text entry per recognised characteristic code; codes without text are skipped,
        /// and a single empty entry is added if the code array cannot be read. Entries accumulate
        /// across every primary instance.
        /// </summary>
        public Collection<String> BiosFeatures = new Collection<String>();
        public string BiosManufacturer;
        public string BiosName;
        public string BiosVersion;
        public string BiosReleaseDate;
        public bool BiosSmBiosPresent;
        public string BiosSmBiosVersion;//SMBIOS = System Management BIOs
        /// <summary>
        /// Fallback text for single properties that fail to convert; ReturnBiosFeature also returns
        /// it for characteristic code 2.
        /// </summary>
        const string Unknown = "Unknown";
        /// <summary>
        /// Holds the instance currently being read; after construction it refers to the last one
        /// enumerated.
        /// </summary>
        ManagementObject info;

        #endregion members

        #region processor
        public BiosInfo()
        {
            ManagementObjectSearcher Mos = new ManagementObjectSearcher(new SelectQuery("Win32_BIOS"));
            foreach (ManagementObject mbo in Mos.Get())
            {
                info = mbo;
                try
                {
                    // Only a primary BIOS supplies the descriptive fields; if PrimaryBIOS cannot
                    // be converted, the outer catch blanks the fields.
                    if (Convert.ToBoolean(info["PrimaryBIOS"]))
                    {
                        try { BiosManufacturer = Convert.ToString(info["Manufacturer"]); } catch { BiosManufacturer = Unknown; }
                        try { BiosName = Convert.ToString(info["Name"]); } catch { BiosName = Unknown; }
                        try { BiosVersion = Convert.ToString(info["Version"]); } catch { BiosVersion = Unknown; }
                        // WMI dates use the CIM datetime format, which starts with YYYYMMDD.
                        // Inserting at 4 gives YYYY-MMDD, and inserting at 7, which counts the
                        // first dash, gives YYYY-MM-DD. A value shorter than eight characters
                        // throws and yields Unknown.
                        try { BiosReleaseDate = Convert.ToString(info["ReleaseDate"]).Substring(0, 8).Insert(4, "-").Insert(7, "-"); } catch { BiosReleaseDate = Unknown; }
                        try
                        {
                            short[] SysFeatures = (short[])info["BiosCharacteristics"];
                            for (int r = 0; r <= (SysFeatures.Length - 1); r++)
                            {
                                // ReturnBiosFeature is called twice per code, once to test and
                                // once to add; negative codes and codes above 63 map to an empty
                                // string and are dropped.
                                if (!String.IsNullOrEmpty(ReturnBiosFeature(SysFeatures[r])))
                                { BiosFeatures.Add(ReturnBiosFeature(SysFeatures[r])); }
                            }
                        }
                        catch { BiosFeatures.Add(""); }
                    }
                    // Runs for every instance, primary or not.
                    try
                    {
                        BiosSmBiosPresent = Convert.ToBoolean(info["SMBIOSPresent"]);
                        //get the property values only if the SMBIOS is available
                        if (BiosSmBiosPresent)
                        {
                            // Builds major.minor; for example, major 2 and minor 7 give 2.7.
                            BiosSmBiosVersion = Convert.ToString(info["SMBIOSMajorVersion"]) + "." + Convert.ToString(info["SMBIOSMinorVersion"]);
                        }
                        else
                        {
                            BiosSmBiosVersion = "";
                        }
                    }
                    catch { BiosSmBiosPresent = false; BiosSmBiosVersion = ""; }
                }
                catch
                {
                    // Reached only when a step outside the per-property catches throws, such as
                    // converting PrimaryBIOS; BiosVersion and the feature list keep whatever they
                    // already held.
                    BiosManufacturer = "";
                    BiosName = "";
                    BiosReleaseDate = "";
                    BiosSmBiosPresent = false;
                    BiosSmBiosVersion = "";
                }
            }
            // Releases the searcher once enumeration finishes.
            Mos.Dispose();
        }

        /// <summary>
        /// Maps a BIOS characteristics code to text. Codes 40–47 and 48–63 are reported as
        /// vendor-reserved ranges before the switch, 0–39 get individual descriptions, and anything
        /// else returns an empty string, which the constructor treats as no feature. For example,
        /// 45 returns the BIOS vendor text and 70 returns empty.
        /// </summary>
        private static string ReturnBiosFeature(Int16 shtFeature)
        {
            string strRetVal = String.Empty;


            if ((shtFeature > 39) & (shtFeature < 48)) { return ("Reserved for BIOS vendor"); }
            else if ((shtFeature > 47) & (shtFeature < 64)) { return ("Reserved for system vendor"); }
            else
            {
                switch (shtFeature)
                {
                    case 0: strRetVal = ("Reserved"); break;
                    case 1: strRetVal = ("Reserved"); break;
                    case 2: strRetVal = (Unknown); break;
                    case 3: strRetVal = ("BIOS Characteristics Not Supported "); break;
                    case 4: strRetVal = ("ISA is supported"); break;
                    case 5: strRetVal = ("MCA is supported"); break;
                    case 6: strRetVal = ("EISA is supported"); break;
                    case 7: strRetVal = ("PCI is supported"); break;
                    case 8: strRetVal = ("PC Card(PCMCIA) Is supported"); break;
                    case 9: strRetVal = ("Plug and Play is supported"); break;
                    case 10: strRetVal = ("APM is supported"); break;
                    case 11: strRetVal = ("BIOS is Upgradable (Flash)"); break;
                    case 12: strRetVal = ("BIOS shadowing Is allowed"); break;
                    case 13: strRetVal = ("VL-VESA Is supported"); break;
                    case 14: strRetVal = ("ESCD support Is available"); break;
                    case 15: strRetVal = ("Boot from CD is supported"); break;
                    case 16: strRetVal = ("Selectable Boot Is supported"); break;
                    case 17: strRetVal = ("BIOS ROM Is socketed"); break;
                    case 18: strRetVal = ("Boot From PC Card (PCMCIA) is supported"); break;
                    case 19: strRetVal = ("EDD (Enhanced Disk Drive) Specification is supported"); break;
                    case 20: strRetVal = ("Int 13h - Japanese Floppy for NEC 9800 1.2mb (3.5, 1k Bytes/Sector, 360 RPM) is supported"); break;
                    case 21: strRetVal = ("Int 13h - Japanese Floppy for Toshiba 1.2mb (3.5, 360 RPM) is supported"); break;
                    case 22: strRetVal = ("Int 13h - 5.25 / 360 KB Floppy Services are supported"); break;
                    case 23: strRetVal = ("Int 13h - 5.25 /1.2MB Floppy Services are supported"); break;
                    case 24: strRetVal = ("Int 13h - 3.5 / 720 KB Floppy Services are supported"); break;
                    case 25: strRetVal = ("Int 13h - 3.5 / 2.88 MB Floppy Services are supported"); break;
                    case 26: strRetVal = ("Int 5h, Print Screen Service is supported"); break;
                    case 27: strRetVal = ("Int 9h, 8042 Keyboard services are supported"); break;
                    case 28: strRetVal = ("Int 14h, Serial Services are supported"); break;
                    case 29: strRetVal = ("Int 17h, printer services are supported"); break;
                    case 30: strRetVal = ("Int 10h, CGA/Mono Video Services are supported"); break;
                    case 31: strRetVal = ("NEC PC - 98"); break;
                    case 32: strRetVal = ("ACPI supported"); break;
                    case 33: strRetVal = ("USB Legacy Is supported"); break;
                    case 34: strRetVal = ("AGP is supported"); break;
                    case 35: strRetVal = ("I2O boot Is supported"); break;
                    case 36: strRetVal = ("LS-120 boot is supported"); break;
                    case 37: strRetVal = ("ATAPI ZIP Drive boot is supported"); break;
                    case 38: strRetVal = ("1394 boot is supported"); break;
                    case 39: strRetVal = ("Smart Battery supported"); break;
                    default: strRetVal = String.Empty; break;
                }
                
            }
            return strRetVal;

        }
        #endregion processor

        #region publicMethods
        /// <summary>
        /// Appends a heading and four descriptive fields; features and SMBIOS data are not written.
        /// If no primary BIOS was found, the fields are null and each label is appended with
        /// nothing after it.
        /// </summary>
        public void GetInfo(ref StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- BIOS INFORMATION -----");
            strb.AppendLine("manufacturer = " + this.BiosManufacturer);
            strb.AppendLine("name = " + this.BiosName);
            strb.AppendLine("version = " + this.BiosVersion);
            strb.AppendLine("release date = " + this.BiosReleaseDate);
        }
        
        #endregion publicMethods
    }
}
