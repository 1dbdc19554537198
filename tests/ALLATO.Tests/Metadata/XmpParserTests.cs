/*
 * Checks that XmpParser.RetrieveExifMetadata reads an XMP packet into two tag lists and turns XMP
 * text values into binary tag data. EXIF and GPS values land in the first list and tiff values in
 * the second. Both tests share one packet, and the second edits it by string replacement before
 * parsing.
 */
using GARTARO.COPE.Core.Metadata;
using Xunit;

namespace ALLATO.Tests.Metadata;

public class XmpParserTests
{
    /// <summary>
    /// The packet gives values in three forms the parser must read: plain attributes, an rdf:Seq
    /// list and an rdf:parseType='Resource' struct.
    /// </summary>
    private const string Xmp = @"<x:xmpmeta xmlns:x='adobe:ns:meta/'>
 <rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'>
  <rdf:Description rdf:about='' xmlns:exif='http://ns.adobe.com/exif/1.0/' xmlns:tiff='http://ns.adobe.com/tiff/1.0/'
     exif:ExposureTime='1/250' exif:GPSLatitude='55,40.5N' tiff:Make='Camera Maker'>
   <exif:ISOSpeedRatings><rdf:Seq><rdf:li>200</rdf:li></rdf:Seq></exif:ISOSpeedRatings>
   <exif:Flash rdf:parseType='Resource'><exif:Fired>True</exif:Fired><exif:Mode>1</exif:Mode></exif:Flash>
  </rdf:Description>
 </rdf:RDF>
</x:xmpmeta>";

    [Fact]
    public void ExifGpsAndIfdTagsComeFromXmp()
    {
        XmpParser.RetrieveExifMetadata(Xmp, out var exif, out var ifd);

        var exposure = exif.Single(t => t.TagId == 33434);
        Assert.Equal(MetadataTag.DataType.Rational, exposure.Type);
        Assert.Equal(new[] { 1u, 250u }, new[] { BitConverter.ToUInt32(exposure.Data, 0), BitConverter.ToUInt32(exposure.Data, 4) });
        Assert.Equal((ushort)200, BitConverter.ToUInt16(exif.Single(t => t.TagId == 34855).Data, 0));
        // Flash packs Fired=True as bit 0 and Mode=1 into bits 3 and 4, so 1 + (1 << 3) = 9.
        Assert.Equal((ushort)0b1001, BitConverter.ToUInt16(exif.Single(t => t.TagId == 37385).Data, 0));

        var latitude = exif.Single(t => t.TagId == 2);
        // '55,40.5N' becomes three rationals, 55/1 degrees, 405/10 minutes and 0/1 seconds, and
        // the trailing N goes into tag 1.
        Assert.Equal(new uint[] { 55, 1, 405, 10, 0, 1 }, Enumerable.Range(0, 6).Select(i => BitConverter.ToUInt32(latitude.Data, i * 4)));
        Assert.Equal("N", exif.Single(t => t.TagId == 1).StringData[0]);

        var make = Assert.Single(ifd);
        Assert.Equal((271u, MetadataTag.DataType.String, "Camera Maker"), (make.TagId, make.Type, make.StringData[0]));
    }

    [Fact]
    public void ADateThatIsNoFullDateGivesNoTagAndTheOtherTagsStay()
    {
        // Inserting before exif:ExposureTime adds both dates to the same element; '2020' has no
        // month, day or time.
        string xmp = Xmp.Replace("exif:ExposureTime", "exif:DateTimeOriginal='2020' exif:DateTimeDigitized='2021-05-04T10:20:30' exif:ExposureTime");
        XmpParser.RetrieveExifMetadata(xmp, out var exif, out _);

        Assert.DoesNotContain(exif, t => t.TagId == 36867);
        Assert.Equal("2021:05:04 10:20:30", exif.Single(t => t.TagId == 36868).StringData[0]);
        Assert.Contains(exif, t => t.TagId == 33434);
    }
}
