/*
 * Serializable optional color tag, rating and date taken for a variant. FromVariant captures these
 * values, and ApplyToVariant writes back only those present.
 */
using System;
using System.Text.Json.Serialization;

namespace ALLATO.Core.Import.Persistence
{
    public class SerializableVariantImporterSettings
    {
        public int? ColorTag { get; set; }
        public int? Rating { get; set; }
        public DateTime? Date { get; set; }

        /// <summary>
        /// When TryGetValue fails for a key, the property stays null rather than 0; Date comes from
        /// the owning image.
        /// </summary>
        public static SerializableVariantImporterSettings FromVariant(ICoreVariant argVariant)
        {
            return new SerializableVariantImporterSettings()
            {
                ColorTag = argVariant.Settings.TryGetValue("ColorTagId", out int tag) ? tag : null,
                Rating = argVariant.Settings.TryGetValue("Rating", out int rating) ? rating : null,
                Date = argVariant.CoreImage.DateTaken
            };
        }

        /// <summary>
        /// Null properties are skipped, so values not held here stay unchanged on the variant.
        /// </summary>
        public void ApplyToVariant(ICoreVariant argVariant)
        {
            if (this.ColorTag != null)
            {
                argVariant.ColorTagId = this.ColorTag.Value;
            }

            if (this.Rating != null)
            {
                argVariant.Rating = this.Rating.Value;
            }

            if (this.Date != null)
            {
                argVariant.CoreImage.DateTaken = this.Date.Value;
            }
        }

        /// <summary>
        /// Not written to JSON; true when ApplyToVariant would change nothing.
        /// </summary>
        [JsonIgnore] public bool IsEmpty => this.ColorTag == null && this.Rating == null && this.Date == null;
    }
}
