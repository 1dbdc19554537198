/// <summary>
/// Marker attribute with no members, used to tag code excluded from coverage.
/// </summary>
internal sealed class CoverageExcludeAttribute : System.Attribute
{
    public CoverageExcludeAttribute()
    {
    }
}
