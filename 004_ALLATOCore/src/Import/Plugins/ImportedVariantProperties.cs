/*
 * JSON-bound data for one imported variant: file paths for two platforms, a thumbnail path, album
 * ids, text metadata, size, rating, color tag, location, XMP and error texts. Every field is
 * optional. Numeric fields are nullable, so an absent value stays distinct from zero. Path is
 * computed and never serialized.
 */
using System;
using System.Collections.Generic;
using ALLATO.Framework.Extensions;
using GARTARO.ResharperAnnotations;
using Newtonsoft.Json;

namespace ALLATO.Core.Import.Plugins
{
  public sealed class ImportedVariantProperties
  {
    /// <summary>
    /// Json.NET still binds this private property because it carries JsonProperty; it is read only
    /// through Path.
    /// </summary>
    [JsonProperty("pathMac")]
    [CanBeNull]
    private String PathMac
    {
      get;
      set;
    }

    [JsonProperty("pathWindows")]
    [CanBeNull]
    internal String PathWindows
    {
      get;
      set;
    }

    [JsonIgnore]
    [CanBeNull]
    public String Path
    {
      get
      {
        // The Windows path wins unless it is null, empty or whitespace. Example: "  " falls back
        // to PathMac, and when both are absent the result is null.
        return PathWindows.IsNullOrWhiteSpace() ? PathMac : PathWindows;
      }
    }

    [JsonProperty("thumbPath")]
    [CanBeNull]
    public String ThumbnailPath
    {
      get;
      set;
    }

    [JsonProperty("collectionIDs")]
    [CanBeNull]
    public String[] AlbumIDs
    {
      get;
      set;
    }

    [JsonProperty("keywords")]
    [CanBeNull]
    public String Keywords
    {
      get;
      set;
    }

    [JsonProperty("caption")]
    [CanBeNull]
    public String Caption
    {
      get;
      set;
    }

    [JsonProperty("copyright")]
    [CanBeNull]
    public String Copyright
    {
      get;
      set;
    }

    [JsonProperty("whiteBalancePreset")]
    [CanBeNull]
    public String WhitebalancePreset
    {
      get;
      set;
    }

    [JsonProperty("crop")]
    [CanBeNull]
    public String Crop
    {
      get;
      set;
    }

    [JsonProperty("pixelWidth")]
    [CanBeNull]
    public Int32? Width
    {
      get;
      set;
    }

    [JsonProperty("pixelHeight")]
    [CanBeNull]
    public Int32? Height
    {
      get;
      set;
    }

    [JsonProperty("styles")]
    [CanBeNull]
    public IDictionary<String, Object>[] Styles
    {
      get;
      set;
    }

    [JsonProperty("rating")]
    [CanBeNull]
    public Int32? Rating
    {
      get;
      set;
    }

    [JsonProperty("colorTag")]
    [CanBeNull]
    public Int32? ColorTag
    {
      get;
      set;
    }

    [JsonProperty("latitude")]
    [CanBeNull]
    public String Latitude { get; set; }

    [JsonProperty("longitude")]
    [CanBeNull]
    public String Longitude { get; set; }

    [JsonProperty("altitude")]
    [CanBeNull]
    public String Altitude { get; set; }

    [JsonProperty("xmp")]
    [CanBeNull]
    public String Xmp { get; set; }

    [JsonProperty("errorUser")]
    [CanBeNull]
    public String ItemErrorUser { get; set; }

    [JsonProperty("errorTechnical")]
    [CanBeNull]
    public String ItemErrorTechnical { get; set; }
  }
}
