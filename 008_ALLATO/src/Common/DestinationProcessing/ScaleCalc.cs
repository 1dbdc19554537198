/*
 * Computes the output size of an image for a destination. From a source pixel size and one resize
 * mode it derives a scale factor, the scaled pixel size and the size in the chosen measurement
 * unit. Both constructors funnel into Init, which picks a per-mode routine. Those routines share
 * the Scale, pixel, metric and clamp fields, and every value is fixed at construction. The scale
 * is kept between a floor and a ceiling, and the routines record which sides hit a limit or fell
 * short of the target, while getters expose the results as numbers, formatted text and size
 * estimates.
 */
using System;
using System.Linq;
using System.Drawing;
using ImgCore;
using ALLATO.Common.ImageCore;

namespace ALLATO.Common.DestinationProcessing
{
  /// <summary>
  /// Instances are filled once by a constructor and then only read; the public clamp flags start
  /// false and are written only by the scaling routines.
  /// </summary>
  public class ScaleCalc
  {
    /// <summary>
    /// Bounds for Scale as a factor of the source size: 0.01 is 1% and 2.5 is 250%. Init copies
    /// them into scaleMin and scaleMax.
    /// </summary>
    public const float cIC_MIN_SCALE = 0.01f;
    public const string IC_MIN_SCALE_Property = nameof(IC_MIN_SCALE);
    public const float cIC_MAX_SCALE = 2.5f;
    public const string IC_MAX_SCALE_Property = nameof(IC_MAX_SCALE);

    public static float IC_MIN_SCALE
    {
      get { return cIC_MIN_SCALE; }
    }

    public static float IC_MAX_SCALE
    {
      get { return cIC_MAX_SCALE; }
    }


    /// <summary>
    /// Upper bound on Scale for this instance: IC_MAX_SCALE, or 1.0 when upscaling is forbidden in
    /// any mode except Fixed.
    /// </summary>
    private double scaleMax;

    private double scaleMin;

    private double Scale;
    /// <summary>
    /// The resolution exactly as passed in; EqualizePPU converts only a local copy, so GetPPU
    /// reports it in the destination's resolution unit.
    /// </summary>
    private double PPU;
    private double WidthMetric;
    private double HeightMetric;
    private int WidthPixels;
    private int HeightPixels;
    private IC_ResolutionUnit ResUnit;
    private ScaleUnitType MesUnit;

    /// <summary>
    /// Set true when the scale hit a bound, and in the size modes also when that side ends short of
    /// the target box; ScaleClamped only marks a hit bound.
    /// </summary>
    public bool WidthClamped;
    public bool HeightClamped;
    public bool ScaleClamped;

    private double ScaleMax
    {
      get { return scaleMax; }
    }
    
    private double ScaleMin
    {
      get { return scaleMin; }
    }

    /// <summary>
    /// Math.Round rounds halves to even here, so a 100.5 wide crop gives 100 and 101.5 gives 102.
    /// </summary>
    public static System.Drawing.Size CropFToSizeRound( GARTARO.ModelCoreWrapper.CropRectangle crop )
    {
        return new System.Drawing.Size( ( int )System.Math.Round( ( double )crop.Width ),
                                   ( int )System.Math.Round( ( double )crop.Height ) );
    }
    
    public static System.Drawing.Size SizeFToSizeRound( SizeF size )
    {
      return new System.Drawing.Size( ( int )System.Math.Round( ( double )size.Width ),
                                 ( int )System.Math.Round( ( double )size.Height ) );
    }

    /// <summary>
    /// Set from the destination file type; it only changes the width and height text, which then
    /// gets a leading ~.
    /// </summary>
    public bool IsQuickProof { get; set; }

    /// <summary>
    /// Fixed reads scale as a percentage, the other modes read toWidth and toHeight in the
    /// measurement unit, and resolution is given per resUnit.
    /// </summary>
    public ScaleCalc( DestinationScaleType scaleTo, IC_ResolutionUnit resUnit, ScaleUnitType mesUnit,
                      int width,      // Source image width in pixel count (untransformed from sensor).
                      int height,     // Source image height in pixel count (untransformed from sensor).
                      double resolution,
                      double scale,   // Scale amount for .ScaleFixed
                      bool neverUpscale, double toWidth, double toHeight )
    {
      this.Init( scaleTo, resUnit, mesUnit, width, height, resolution, scale, neverUpscale, toWidth, toHeight );
    }

    public ScaleCalc( System.Drawing.Size size, IDestinationProcessingSettings destination )
    {
      // Without a destination every field stays at its default, so WidthPixels is 0 and
      // GetIsValidScale returns false.
      if( destination == null )
        return;

      IsQuickProof = ( destination.FileType == DeveloperFileType.JpegQuickProof );

      double toWidth, toHeight;
      // LongEdge and ShortEdge put the same edge length in both targets; Fixed, ToWidth and
      // ToHeight take ScaleWidth and ScaleHeight, which Fixed then ignores.
      switch( destination.ScaleType )
      {
        case DestinationScaleType.ToSize:
          toWidth = destination.ScaleSize.Width;
          toHeight = destination.ScaleSize.Height;
          break;
        case DestinationScaleType.LongEdge:
          toHeight = toWidth = destination.ScaleLongEdge;
          break;
        case DestinationScaleType.ShortEdge:
          toHeight = toWidth = destination.ScaleShortEdge;
          break;
        case DestinationScaleType.WidthByHeight:
          toWidth = destination.ScaleWidthByHeightWidth;
          toHeight = destination.ScaleWidthByHeightHeight;
          break;
        default:
          toWidth = destination.ScaleWidth;
          toHeight = destination.ScaleHeight;
          break;
      }

      this.Init( destination.ScaleType, destination.ResolutionUnit, destination.ScaleUnit, size.Width, size.Height, destination.Resolution, destination.ScaleFixed, destination.NeverUpscale, toWidth, toHeight );
    }

    /// <summary>
    /// Turns a target size into integers by moving the decimal point: inch and cm use ×100, mm ×10,
    /// pixels ×1, so 8.5 × 11 in gives 850:1100.
    /// </summary>
    public static ALLATO.Common.ImageCore.Rational GetFixedSizeAspectRatio( ScaleUnitType scaleUnit, SizeF scaleSize )
    {
        float mul = 1.0f;
        switch( scaleUnit )
        {
            case ScaleUnitType.Inch:
            case ScaleUnitType.Centimeter:
                mul = 100.0f;
                break;
            case ScaleUnitType.Millimeter:
                mul = 10.0f;
                break;
        }

        return new ALLATO.Common.ImageCore.Rational( ( int )System.Math.Round( scaleSize.Width * mul, 0 ),
                                  ( int )System.Math.Round( scaleSize.Height * mul, 0 ) );
    }

    private void Init( DestinationScaleType scaleType, IC_ResolutionUnit resUnit, ScaleUnitType mesUnit,
                   int width,      // Source image width in pixel count (untransformed from sensor).
                   int height,     // Source image height in pixel count (untransformed from sensor).
                   double resolution,
                   double scale,   // Scale amount for .ScaleFixed
                   bool neverUpscale, double toWidth, double toHeight )
    {
      // The bounds are reset on each calculation; for neverUpscale the ceiling drops to 1.0 in
      // every mode but Fixed, so a Fixed percentage is judged only against 2.5 by GetIsValidScale.
      this.scaleMax = ScaleCalc.IC_MAX_SCALE;
      this.scaleMin = ScaleCalc.IC_MIN_SCALE;

      if( neverUpscale && scaleType != DestinationScaleType.Fixed )
        this.scaleMax = 1.0;

      this.ResUnit = resUnit;
      this.MesUnit = mesUnit;
      this.PPU = resolution;

      // None matches no case, so nothing is computed and a new instance keeps zero sizes.
      switch( scaleType )
      {
        case DestinationScaleType.Fixed:
          // A scale of 50 on a 6000 × 4000 image gives Scale 0.5 and 3000 × 2000 pixels. Fixed
          // applies no bounds and sets no clamp flags.
          this.Scale = scale / 100.0;
          this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale, 0 );
          this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale, 0 );

          if( this.MesUnit == ScaleUnitType.Pixels )
          {
            this.WidthMetric = ( double )WidthPixels;
            this.HeightMetric = ( double )HeightPixels;
          }
          else
          {
            // After conversion resolution is pixels per measurement unit; at 300 per inch, 3000
            // pixels give 10.00 in, and height follows the pixel aspect, 10 × 2000 / 3000 = 6.67.
            this.EqualizePPU( ref resolution );
            this.WidthMetric = System.Math.Round( ( double )this.WidthPixels / resolution, 2 );
            this.HeightMetric = System.Math.Round( this.WidthMetric * ( ( double )this.HeightPixels / ( double )this.WidthPixels ), 2 );
          }
          break;
        case DestinationScaleType.ToWidth:
          if( mesUnit == ScaleUnitType.Pixels )
            ScaleToPixelWidth( width, height, toWidth );
          else
          {
            EqualizePPU( ref resolution );
            ScaleToMetricWidth( width, height, toWidth, resolution );
          }
          break;
        case DestinationScaleType.ToHeight:
          if( mesUnit == ScaleUnitType.Pixels )
            ScaleToPixelHeight( width, height, toHeight );
          else
          {
            EqualizePPU( ref resolution );
            ScaleToMetricHeight( width, height, toHeight, resolution );
          }
          break;
        case DestinationScaleType.ToSize:
          if( mesUnit == ScaleUnitType.Pixels )
            ScaleToPixelSize( width, height, toWidth, toHeight, false );
          else
          {
            EqualizePPU( ref resolution );
            ScaleToMetricSize( width, height, toWidth, toHeight, resolution, false );
          }
          break;
        case DestinationScaleType.WidthByHeight:
          if( mesUnit == ScaleUnitType.Pixels )
            ScaleToPixelSize( width, height, toWidth, toHeight, true );
          else
          {
            EqualizePPU( ref resolution );
            ScaleToMetricSize( width, height, toWidth, toHeight, resolution, true );
          }
          break;
        // The edge length is in both targets, so only the branch matters: a landscape image sizes
        // its width, a portrait or square one its height.
        case DestinationScaleType.LongEdge:
          if( mesUnit == ScaleUnitType.Pixels )
          {
            if( width > height )
              ScaleToPixelWidth( width, height, toWidth );
            else
              ScaleToPixelHeight( width, height, toHeight );
          }
          else
          {
            EqualizePPU( ref resolution );
            if( width > height )
              ScaleToMetricWidth( width, height, toWidth, resolution );
            else
              ScaleToMetricHeight( width, height, toHeight, resolution );
          }
          break;
        // Mirrors LongEdge: width is sized only when it is the shorter side, so a square image
        // sizes its height.
        case DestinationScaleType.ShortEdge:
          if( mesUnit == ScaleUnitType.Pixels )
          {
            if( width < height )
              ScaleToPixelWidth( width, height, toWidth );
            else
              ScaleToPixelHeight( width, height, toHeight );
          }
          else
          {
            EqualizePPU( ref resolution );
            if( width < height )
              ScaleToMetricWidth( width, height, toWidth, resolution );
            else
              ScaleToMetricHeight( width, height, toHeight, resolution );
          }
          break;
      }
    }

    /// <summary>
    /// Converts resolution from pixels per ResUnit into pixels per MesUnit, e.g. 300 per inch
    /// becomes 300 / 2.54 ≈ 118.11 per cm. Matching units, Pixels and any other resolution unit
    /// leave it unchanged.
    /// </summary>
    private void EqualizePPU( ref double resolution )
    {
      switch( ResUnit )
      {
        case IC_ResolutionUnit.ruMillimeter:
          switch( MesUnit )
          {
            case ScaleUnitType.Inch:
              resolution = resolution * 25.4;
              break;
            case ScaleUnitType.Centimeter:
              resolution = resolution * 10.0;
              break;
          }
          break;
        case IC_ResolutionUnit.ruCentimeter:
          switch( MesUnit )
          {
            case ScaleUnitType.Inch:
              resolution = resolution * 2.54;
              break;
            case ScaleUnitType.Millimeter:
              resolution = resolution / 10.0;
              break;
          }
          break;
        case IC_ResolutionUnit.ruInch:
          switch( MesUnit )
          {
            case ScaleUnitType.Millimeter:
              resolution = resolution / 25.4;
              break;
            case ScaleUnitType.Centimeter:
              resolution = resolution / 2.54;
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Sizes by width with Scale = toWidth / width. Inside the bounds the width is toWidth
    /// truncated and the height rounded, e.g. 6000 × 4000 to 1500 gives 0.25 and 1500 × 1000. At a
    /// bound all three flags are set and both sides come from the bound, e.g. 8000 with
    /// neverUpscale gives 1.0 and 6000 × 4000.
    /// </summary>
    private void ScaleToPixelWidth( int width, int height, double toWidth )
    {
      this.Scale = toWidth / ( double )width;

      if( this.Scale > this.ScaleMax )
      {
        this.Scale = this.ScaleMax;
        this.WidthClamped = true;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale );
      }
      else if( this.Scale < this.ScaleMin )
      {
        this.Scale = this.ScaleMin;
        this.WidthClamped = true;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale );

      }
      else
      {
        this.WidthPixels = ( int )toWidth;
        this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale );
        this.WidthClamped = false;
        this.HeightClamped = false;
        this.ScaleClamped = false;
      }
      this.WidthMetric = ( double )WidthPixels;
      this.HeightMetric = ( double )HeightPixels;
    }

    /// <summary>
    /// Same as ScaleToPixelWidth with the roles swapped: height is the target, truncated, and width
    /// follows the rounded scale.
    /// </summary>
    private void ScaleToPixelHeight( int width, int height, double toHeight )
    {
      this.Scale = toHeight / ( double )height;

      if( this.Scale > ScaleMax )
      {
        this.Scale = this.ScaleMax;
        this.WidthClamped = true;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale );
      }
      else if( this.Scale < ScaleMin )
      {
        this.Scale = this.ScaleMin;
        this.WidthClamped = true;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( ( double )height * this.Scale );
      }
      else
      {
        this.HeightPixels = ( int )toHeight;
        this.WidthPixels = ( int )System.Math.Round( ( double )width * this.Scale );
        this.WidthClamped = false;
        this.HeightClamped = false;
        this.ScaleClamped = false;
      }
      this.WidthMetric = ( double )WidthPixels;
      this.HeightMetric = ( double )HeightPixels;
    }

    /// <summary>
    /// Fits the image inside a target box. Unless forceRatio is set, a box whose orientation is
    /// opposite to the image's is turned, so 1500 × 1000 for a 4000 × 6000 portrait becomes 1000 ×
    /// 1500; a square box or image is never turned.
    /// </summary>
    private void ScaleToPixelSize( int width, int height, double toWidth, double toHeight, bool forceRatio )
    {
      double toRatio = toWidth / toHeight;
      double curRatio = ( double )width / ( double )height;

      if( !forceRatio )
      {
        if( ( toRatio < 1.0 && curRatio > 1.0 ) || ( toRatio > 1.0 && curRatio < 1.0 ) )
        {
          double temp;

          temp = toWidth;
          toWidth = toHeight;
          toHeight = temp;
          toRatio = toWidth / toHeight;
        }
      }

      // A box relatively wider than the image makes height the limit, else width: 6000 × 4000 in a
      // 1000 × 1000 box fits width to 1000, height becomes 667, and since 667 < 1000 HeightClamped
      // marks the box as not filled.
      if( toRatio > curRatio )
      {
        // AutoFit height to target height
        this.ScaleToPixelHeight( width, height, toHeight );

        // Are we resized to the img width after clamping
        if( !this.WidthClamped )
          this.WidthClamped = ( this.WidthMetric < toWidth ? true : false );
      }
      else
      {
        // AutoFit width to target width
        this.ScaleToPixelWidth( width, height, toWidth );

        // Are we resized to the img height after clamping
        if( !this.HeightClamped )
          this.HeightClamped = ( this.HeightMetric < toHeight ? true : false );
      }
    }

    /// <summary>
    /// Scale = toWidth × pixels per unit / source width, e.g. 10 in at 300 per inch on 6000 pixels
    /// gives 0.5, 3000 × 2000 pixels and a height of 6.67 in. A bound rewrites WidthMetric from the
    /// bounded scale; HeightClamped is not touched here.
    /// </summary>
    private void ScaleToMetricWidth( int width, int height, double toWidth, double resolution )
    {
      this.WidthMetric = toWidth;
      this.Scale = ( toWidth * resolution ) / width;

      if( this.Scale > this.ScaleMax )
      {
        this.Scale = this.ScaleMax;
        this.WidthClamped = true;
        this.WidthMetric = ( double )width * this.Scale / resolution;
        this.ScaleClamped = true;
      }
      else if( this.Scale < this.ScaleMin )
      {
        this.Scale = this.ScaleMin;
        this.WidthClamped = true;
        this.ScaleClamped = true;
        this.WidthMetric = ( double )width * this.Scale / resolution;
      }
      else
      {
        this.WidthClamped = false;
        this.ScaleClamped = false;
      }

      this.WidthPixels = ( int )System.Math.Round( width * this.Scale );
      this.HeightPixels = ( int )System.Math.Round( height * this.Scale );

      // Height follows width by the pixel aspect, so rounding of the pixel counts carries into the
      // metric value, which is rounded to two places.
      this.HeightMetric = System.Math.Round( this.WidthMetric * ( ( double )this.HeightPixels / ( double )this.WidthPixels ), 2 );

    }

    /// <summary>
    /// Mirror of ScaleToMetricWidth for height; WidthClamped is not touched here, and WidthMetric
    /// is derived from the pixel aspect.
    /// </summary>
    private void ScaleToMetricHeight( int width, int height, double toHeight, double resolution )
    {
      this.HeightMetric = toHeight;
      this.Scale = ( toHeight * resolution ) / height;

      if( this.Scale > this.ScaleMax )
      {
        this.Scale = this.ScaleMax;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.HeightMetric = ( double )height * this.Scale / resolution;
      }
      else if( this.Scale < this.ScaleMin )
      {
        this.Scale = this.ScaleMin;
        this.HeightClamped = true;
        this.ScaleClamped = true;
        this.HeightMetric = ( double )height * this.Scale / resolution;
      }
      else
      {
        this.ScaleClamped = false;
        this.HeightClamped = false;
      }

      this.WidthPixels = ( int )System.Math.Round( width * this.Scale );
      this.HeightPixels = ( int )System.Math.Round( height * this.Scale );

      this.WidthMetric = System.Math.Round( this.HeightMetric * ( ( double )this.WidthPixels / ( double )this.HeightPixels ), 2 );
    }

    /// <summary>
    /// Metric version of ScaleToPixelSize with the fit done inline: the same turning of the box and
    /// choice of limiting side, with the other side flagged when it ends short. For 6000 × 4000 at
    /// 300 per inch, an 8 × 10 in box turns to 10 × 8, width fits 10 in and height 6.67 &lt; 8 sets
    /// HeightClamped.
    /// </summary>
    private void ScaleToMetricSize( int width, int height, double toWidth, double toHeight, double resolution, bool forceRatio )
    {
      double toRatio = toWidth / toHeight;
      double curRatio = ( double )width / ( double )height;

      if( !forceRatio )
      {
        if( ( toRatio < 1.0 && curRatio > 1.0 ) || ( toRatio > 1.0 && curRatio < 1.0 ) )
        {
          double temp;

          temp = toWidth;
          toWidth = toHeight;
          toHeight = temp;
          toRatio = toWidth / toHeight;
        }
      }

      if( toRatio > curRatio )
      {
        this.HeightMetric = toHeight;
        this.Scale = ( toHeight * resolution ) / height;

        if( this.Scale > this.ScaleMax )
        {
          this.Scale = this.ScaleMax;
          this.HeightClamped = true;
          this.HeightMetric = ( double )height * this.Scale / resolution;
          this.WidthClamped = true;
          this.ScaleClamped = true;
        }
        else if( this.Scale < this.ScaleMin )
        {
          this.Scale = this.ScaleMin;
          this.HeightClamped = true;
          this.HeightMetric = ( double )height * this.Scale / resolution;
          this.WidthClamped = true;
          this.ScaleClamped = true;
        }
        else
        {
          this.HeightClamped = false;
          this.WidthClamped = false;
          this.ScaleClamped = false;
        }

        this.WidthPixels = ( int )System.Math.Round( width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( height * this.Scale );

        this.WidthMetric = System.Math.Round( this.HeightMetric * ( ( double )this.WidthPixels / ( double )this.HeightPixels ), 2 );

        if( !this.WidthClamped )
          this.WidthClamped = ( this.WidthMetric < toWidth ? true : false );

      }
      else
      {
        this.WidthMetric = toWidth;
        this.Scale = ( toWidth * resolution ) / width;

        if( this.Scale > this.ScaleMax )
        {
          this.Scale = this.ScaleMax;
          this.WidthClamped = true;
          this.ScaleClamped = true;
          this.WidthMetric = ( double )width * this.Scale / resolution;
          this.HeightClamped = true;
        }
        else if( this.Scale < this.ScaleMin )
        {
          this.Scale = this.ScaleMin;
          this.WidthClamped = true;
          this.ScaleClamped = true;
          this.WidthMetric = ( double )width * this.Scale / resolution;
          this.HeightClamped = true;
        }
        else
        {
          this.ScaleClamped = false;
          this.WidthClamped = false;
          this.HeightClamped = false;
        }

        this.WidthPixels = ( int )System.Math.Round( width * this.Scale );
        this.HeightPixels = ( int )System.Math.Round( height * this.Scale );

        this.HeightMetric = System.Math.Round( this.WidthMetric * ( ( double )this.HeightPixels / ( double )this.WidthPixels ), 2 );

        if( !this.HeightClamped )
          this.HeightClamped = ( this.HeightMetric < toHeight ? true : false );
      }
    }

    public double GetScale
    {
      get { return Scale; }
    }

    /// <summary>
    /// False when Scale is above the ceiling, which only Fixed can reach since the other modes
    /// clamp, e.g. 300% gives 3.0 &gt; 2.5; also false under 10 pixels wide, including the zero
    /// width of an uncomputed instance.
    /// </summary>
    public bool GetIsValidScale
    {
        get
        {

            if ( Scale > ScaleMax)
                return false;
            if ( WidthPixels < 10)
                return false;

            return true;
        }
    }

    public int GetScaledPixelWidth
    {
      get { return WidthPixels; }
    }

    public int GetScaledPixelHeight
    {
      get { return HeightPixels; }
    }

    public double GetScaledWidth
    {
      get { return WidthMetric; }
    }

    public double GetScaledHeight
    {
      get { return HeightMetric; }
    }

    /// <summary>
    /// A quick-proof destination gets a leading ~ on the size text.
    /// </summary>
    public string GetScaledHeightText()
    {
        if (this.IsQuickProof)
            return string.Format("~{0}", this.GetToTextFormatted(this.HeightMetric));
      else
        return this.GetToTextFormatted( this.HeightMetric );
    }

    public string GetScaledWidthText()
    {
      if( this.IsQuickProof )
        return string.Format( "~{0}", this.GetToTextFormatted( this.WidthMetric ) );
      else
        return this.GetToTextFormatted( this.WidthMetric );
    }

    /// <summary>
    /// Decimals follow the unit: two for inch and cm, one for mm, none for pixels, so 6.666 in
    /// shows 6.67 and 169.33 mm shows 169.3; string.Format uses the current culture's separator.
    /// </summary>
    private string GetToTextFormatted( double v )
    {
      switch( this.MesUnit )
      {
        case ScaleUnitType.Inch:
        case ScaleUnitType.Centimeter:
          return string.Format( "{0:F2}", System.Math.Round( v, 2 ) );

        case ScaleUnitType.Millimeter:
          return string.Format( "{0:F1}", System.Math.Round( v, 1 ) );

        default:
          return string.Format( "{0:F0}", System.Math.Round( v, 0 ) );
      }
    }

    public IC_ResolutionUnit GetResolutionUnit
    {
      get { return ResUnit; }
    }

    public ScaleUnitType GetMeasurementUnit
    {
      get { return MesUnit; }
    }

    public string GetMeasurementUnitString
    {
      get
      {
        // An empty or null unit name from ScaleUnitToString is shown as <>.
        var un = DestinationProcessingSettings.ScaleUnitToString( MesUnit );

        if( !string.IsNullOrEmpty( un ) )
          return un;
        else
          return "<>";
      }
    }

    public double GetPPU
    {
      get { return PPU; }
    }

    /// <summary>
    /// Uncompressed RGB size in KiB at 3 bytes per pixel: 6000 × 4000 gives 72,000,000 / 1024 =
    /// 70312 after integer division. The long casts keep the product from overflowing int.
    /// </summary>
    public long Get8bitFileSize
    {
      get
      {
        return ( ( long )WidthPixels ) * ( ( long )HeightPixels ) * 3 / 1024;
      }
    }

    /// <summary>
    /// Twice the 8-bit size for 2 bytes per channel, 140625 for 6000 × 4000.
    /// </summary>
    public long Get16bitFileSize
    {
      get
      {
        return ( ( long )WidthPixels ) * ( ( long )HeightPixels ) * 3 * 2 / 1024;
      }
    }

    /// <summary>
    /// Quick proofs are estimated as JPEG at quality 90 with defaultProxyRes on both sides,
    /// whatever size was computed; other types use the pixel size from construction.
    /// </summary>
    public uint EstimateFileSize( IDestinationProcessingSettings destination, int defaultProxyRes )
    {
      if (destination.FileType == DeveloperFileType.JpegQuickProof)
      {
        return Common.ImageCore.ImageCore.GetEstimatedFileSize(IC_FileType.ftJPEG, destination.ColorProfilePath, destination.TiffBits,
          90, defaultProxyRes, defaultProxyRes);
      }
      else
      {
        // Other file types map to their ImgCore type through the descriptor and use the
        // destination's JPEG quality and bit depth.
        IC_FileType icFileType = DeveloperFileTypeDescriptor.GetDescriptor(destination.FileType).IcFileType;

        return Common.ImageCore.ImageCore.GetEstimatedFileSize(icFileType, destination.ColorProfilePath, destination.TiffBits,
          destination.JpegQuality, this.WidthPixels, this.HeightPixels);
      }
    }
  }

}
