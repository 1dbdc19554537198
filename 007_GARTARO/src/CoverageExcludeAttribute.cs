/*
 * Declares an empty, sealed attribute class that has no members and no behavior of its own.
 */
using System;

internal sealed class CoverageExcludeAttribute : Attribute
{
}
