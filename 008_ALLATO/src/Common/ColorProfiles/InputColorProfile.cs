using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ImgCore;
using ALLATO.Common.ImageCore;

#pragma warning disable 1591
namespace ALLATO.Common.ColorProfiles
{
  [Serializable]
  [DebuggerDisplay("InputColorProfile, ProductId={ProductId}, DisplayName={DisplayName}")]
  public class InputColorProfile : ColorProfile
  {
    protected string productId;
    protected string displayName;
    protected string translatedDisplayName;

    public string FileNameOverride { get; set; }

    /// <summary>
    /// Constructor for serialization purposes
    /// </summary>
    protected InputColorProfile() : base() { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="path">Path to the profile.</param>
    /// <param name="displayName">Full name to display in GUI that is easier to read and/or includes required extra data.</param>
    /// <param name="profileColorSpace">Color space profile represents</param>
    public InputColorProfile( string path, string displayName, ProfileColorSpace profileColorSpace, string productID, bool isBuiltInProfile, bool argIsCulturalHeritageColorProfile )
        : base( path, profileColorSpace )
    {
      IsBuiltInProfile = isBuiltInProfile;
      this.IsCulturalHeritageColorProfile = argIsCulturalHeritageColorProfile;
      this.productId = productID;
      this.displayName = displayName;

      IsLocalProfile = false;
    }
    
    /// <summary>
    /// Splits "ID-Name" at the first dash only, so "ab-Foo-Bar" gives ID "AB" and name "Foo-Bar".
    /// With no dash, the ID is empty.
    /// </summary>
    public static void DisplayNameFromFileName( string path, out string displayName, out string productID )
    {
      string name = System.IO.Path.GetFileNameWithoutExtension( path );
      string[] v = name.Split( new[] { '-' }, 2 );
      if( v.Length > 1 )
      {
        productID = v[0].Trim().ToUpperInvariant();
        displayName = String.Join( "-", v, 1, v.Length - 1 ).Trim();
      }
      else
      {
        displayName = name;
        productID = String.Empty;
      }
    }

    /// <summary>
    /// A set override replaces the file name from the base class, including an empty string; only
    /// null falls back.
    /// </summary>
    public override string FileName => FileNameOverride ?? base.FileName;


    /// <summary>
    /// Get Profile ID
    /// </summary>
    public string ProductId => productId;

    /// <summary>
    /// Gets <code>true</code> if profile is build-in into application
    /// </summary>
    public bool IsBuiltInProfile { get; protected set; }

    /// <summary>
    /// Whether this color profile is the one known as ICC color profile for Cultural Heritage machinery
    /// </summary>
    public bool IsCulturalHeritageColorProfile { get; private set; }

    /// <summary>
    /// Gets <code>true</code> if profile is imported into application and stored in it
    /// </summary>
    public virtual bool IsLocalProfile { get; protected set; }

    /// <summary>
    /// Saves profile to the file.
    /// </summary>
    /// <param name="destFilePath">File path</param>
    /// <returns><code>false</code> in case of failure</returns>
    public virtual bool SaveToFile(string destFilePath)
    {
      try
      {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destFilePath));
        // File.Copy fails if the destination exists; any failure returns false instead of
        // throwing.
        File.Copy(this.Path, destFilePath);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }
    
    public override string DisplayName
    {
      get
      {
        // The translation is cached; OverrideDisplayName clears it. "&" is doubled so WinForms
        // shows it and does not treat it as a mnemonic.
        this.translatedDisplayName = this.translatedDisplayName ?? TranslateColorProfileName( this.displayName ).Replace("&", "&&");
        return this.translatedDisplayName;
      }
    }
    
    public void OverrideDisplayName( string argS )
    {
      this.displayName = argS;
      this.translatedDisplayName = null;
    }

    public void MarkAsLocal()
    {
      this.IsLocalProfile = true;
    }
    
    public static bool IsValidPath(string path)
    {
      // Only names with a dash are accepted, matching the ID-Name split in
      // DisplayNameFromFileName.
      return System.IO.Path.GetFileNameWithoutExtension(path).Contains("-");
    }

  }

  /// <summary>
  /// In-memory stored color profile
  /// </summary>
  [Serializable]
  [DebuggerDisplay("MemoryInputColorProfile, ProductId={ProductId}, DisplayName={DisplayName}")]
  public class MemoryInputColorProfile : InputColorProfile, IDisposable
  {
    private byte[] pdata;

    public MemoryInputColorProfile(string path, string productId, string display, string fNameWithExtension)
    {
      this.FileNameOverride = fNameWithExtension;
      this.productId = productId;
      this.displayName = display;

      // If no product ID is given, it is taken from the text before the first dash. Unlike
      // DisplayNameFromFileName, this ID is not upper-cased.
      if (String.IsNullOrEmpty(productId) && display.Contains("-"))
      {
        string[] v = display.Split(new[] { '-' }, 2);

        this.productId = v[0].Trim();
        this.displayName = v[1].Trim();
      }

      using (FileStream fs = File.OpenRead(path))
      {
        this.pdata = new byte[fs.Length];
        fs.Read(this.pdata, 0, this.pdata.Length);

        // Register the profile buffer with ImgCore
        GCHandle gc = GCHandle.Alloc(this.Data, GCHandleType.Pinned);
        IntPtr pd = gc.AddrOfPinnedObject();
        ImgCoreDll.IC_ColorProfileLoadBuffer( this.DisplayName, pd, ( uint )fs.Length );
        gc.Free();
      }

      IsLocalProfile = true;
    }
    
    /// <summary>
    /// This overload only reads the bytes; unlike the path constructor it does not register them
    /// with ImgCore.
    /// </summary>
    public MemoryInputColorProfile(Stream stream, string id, string productid, string fNameWithExtension)
    {
      this.FileNameOverride = fNameWithExtension;
      this.productId = productid;
      this.displayName = id;

      if (String.IsNullOrEmpty(this.productId) && id.Contains("-"))
      {
        string[] v = id.Split(new[] { '-' }, 2);

        this.productId = v[0].Trim();
        this.displayName = v[1].Trim();
      }

      this.IsLocalProfile = true;

      this.pdata = new byte[stream.Length];
      stream.Read(this.pdata, 0, this.pdata.Length);
    }

    public byte[] Data => this.pdata;

    /// <summary>
    /// Always true, hiding the value set through the base class setter.
    /// </summary>
    public override bool IsLocalProfile => true;

    public override string DisplayName
    {
      get
      {
        // Translated on every read, not cached, unlike the base class.
        this.translatedDisplayName = TranslateColorProfileName(this.displayName).Replace("&", "&&");
        return this.translatedDisplayName;
      }
    }
    
    public override bool SaveToFile(string destFilePath)
    {
      try
      {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destFilePath));
        // File.Create truncates an existing file, so no old bytes stay past pdata.Length.
        using (FileStream outStream = File.Create(destFilePath))
        {
          outStream.Write(this.pdata, 0, this.pdata.Length);
          outStream.Close();
        }
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Only drops the buffer reference; Data and SaveToFile then see null.
    /// </summary>
    public void Dispose()
    {
      this.pdata = null;
    }

  }
}
#pragma warning restore 1591
