/*
 * JSON-bound description of a catalog to import: its name, its media count and a tree of
 * collections, which CollectionsImportFactory turns into document collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GARTARO.ResharperAnnotations;
using Newtonsoft.Json;

namespace ALLATO.Core.Import.Plugins
{
  public sealed class ImportedCatalogProperties
  {
    [JsonProperty("catalogName")]
    [CanBeNull]
    public String CatalogName { get; set; }

    [JsonProperty("mediaCount")]
    public Int32 MediaCount { get; set; }

    [JsonProperty("allCollections")]
    [CanBeNull]
    public IList<Collection> Collections { get; set; }

    [DebuggerDisplay("{Id} - {Name}")]
    public class Collection
    {
      [JsonProperty("identifier")]
      [CanBeNull]
      public String Id { get; set; }

      [JsonProperty("collectionName")]
      [CanBeNull]
      public String Name { get; set; }

      [JsonProperty("kind")]
      [CanBeNull]
      public String Kind { get; set; }

      [JsonProperty("children")]
      [CanBeNull]
      public IList<Collection> Children { get; set; }

      /// <summary>
      /// False for both null and empty child lists.
      /// </summary>
      public Boolean HasChildren => Children != null && Children.Count > 0;
    }
  }
}
