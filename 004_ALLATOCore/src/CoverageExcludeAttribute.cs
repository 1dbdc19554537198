/*
 * Declares an attribute with no members, placed outside any namespace; it is applied to the Name
 * getter in ClearValuesAction.
 */
#pragma warning disable MA0048
using System;

internal sealed class CoverageExcludeAttribute : Attribute
{
}
