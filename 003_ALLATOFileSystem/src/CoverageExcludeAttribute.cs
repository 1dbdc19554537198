/// <summary>
/// Marker attribute with no members; it carries no behaviour of its own.
/// </summary>
internal sealed class CoverageExcludeAttribute : System.Attribute
{
    public CoverageExcludeAttribute()
    {
    }
}
