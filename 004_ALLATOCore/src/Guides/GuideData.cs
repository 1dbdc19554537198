using GARTARO.ResharperAnnotations;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ALLATO.Core.Serialization;
// ReSharper disable UnusedMember.Global

namespace ALLATO.Core.Guides
{
  /// <summary>
  /// Carries the definition of a guide's identification, position, and size in the viewer.
  /// </summary>
  [XmlRoot("GD")]
  public class GuideData : PListSerializable, INotifyPropertyChanged, ICloneable
  {
    /// <summary>
    /// Default value for the guide coordinate
    /// </summary>
    public const float DEFAULT_GUIDE_COORDINATE = 50f;

    /// <summary>
    /// Default value for the guide coordinate unit
    /// </summary>
    public const GuideUnit DEFAULT_GUIDE_UNIT = GuideUnit.Percentage;

    /// <summary>
    /// Default value for the guide relative to
    /// </summary>
    public const GuideAnchor DEFAULT_GUIDE_ANCHOR = GuideAnchor.Left;

    /// <summary>
    /// Creates a new instance of the <see cref="GuideData"/> class.
    /// </summary>
    public GuideData()
      : this(GuideUnit.Percentage, GuideAnchor.Left)
    { }

    /// <summary>
    /// Instantiates a new guide.
    /// </summary>
    /// <param name="argUnit">The unit.</param>
    /// <param name="argRelativeTo">The relative to.</param>
    public GuideData(GuideUnit argUnit, GuideAnchor argRelativeTo)
    {
      // Assigned through the property, so PropertyChanged is raised, but no handler can be
      // attached yet.
      Coordinate = DEFAULT_GUIDE_COORDINATE;
      Unit = argUnit;
      RelativeTo = argRelativeTo;
    }

    private float m_coordinate;

    /// <summary>Gets or sets the coordinate within its unit.</summary>
    public float Coordinate
    {
      get => m_coordinate;
      set
      {
        // Exact float comparison. Setting the same value raises no event.
        if (value == m_coordinate)
        {
          return;
        }

        m_coordinate = value;
        OnPropertyChanged();
      }
    }

    private GuideUnit m_unit;


    /// <summary>
    /// Gets or sets the unit used to specify the coordinate.
    /// </summary>
    public GuideUnit Unit
    {
      get => m_unit;
      set
      {
        if (value == m_unit)
        {
          return;
        }

        // An undefined value, such as a cast integer, falls back to Percentage instead of
        // throwing. The event is raised even if the unit was already Percentage.
        if (!Enum.IsDefined(typeof(GuideUnit), value))
        {
          m_unit = GuideUnit.Percentage; // Default Unit
        }
        else
        {
          m_unit = value;
        }

        OnPropertyChanged();
      }
    }


    /// <summary>
    /// Gets or sets the coordinate relative to which rectangle.
    /// </summary>
    public GuideAnchor RelativeTo
    {
      get => m_relativeTo;
      set
      {
        if (value == m_relativeTo)
        {
          return;
        }

        // Undefined anchors fall back to Left, with the same event behaviour as Unit.
        if (!Enum.IsDefined(typeof(GuideAnchor), value))
        {
          m_relativeTo = GuideAnchor.Left; // Default RelativeTo
        }
        else
        {
          m_relativeTo = value;
        }

        OnPropertyChanged();
      }
    }

    private GuideAnchor m_relativeTo;

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called when when a property value changed.
    /// </summary>
    /// <param name="argPropertyName">The name of the property.</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string argPropertyName = null) =>
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));

    /// <summary>Gets the XML tag of the guide.</summary>
    [XmlIgnore]
    public override string XMLTag => "GD";

    /// <inheritdoc />
    public object Clone()
    {
      // Copies the three values only. PropertyChanged handlers are not carried over to the clone.
      return new GuideData(Unit, RelativeTo) { Coordinate = Coordinate };
    }
  }
}
