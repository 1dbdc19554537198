using System;
using System.Diagnostics;

namespace GARTARO.ResharperAnnotations
{
    /// <summary>The value of the marked element could be <c>null</c> sometimes.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>The value of the marked element can never be <c>null</c>.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>The items of the marked collection can never be <c>null</c>.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class ItemNotNullAttribute : Attribute
    {
    }

    /// <summary>The items of the marked collection could be <c>null</c>.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
    }

    /// <summary>The marked method makes no observable state changes.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class PureAttribute : Attribute
    {
    }

    /// <summary>The marked parameter is a message format string.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; }
    }

    /// <summary>The marked method raises <c>PropertyChanged</c> for the property named by its argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }

    /// <summary>The marked element is used by reflection or other implicit means.</summary>
    [AttributeUsage(AttributeTargets.All)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }

    /// <summary>The marked element is part of the public API and must not be removed as unused.</summary>
    [AttributeUsage(AttributeTargets.All)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class PublicAPIAttribute : Attribute
    {
    }

    /// <summary>The marked element's strings are (or are not) meant to be localized.</summary>
    [AttributeUsage(AttributeTargets.All)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; }
    }

    /// <summary>The marked parameter, field or property is a path to a file or folder.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute()
        {
        }

        public PathReferenceAttribute(string basePath)
        {
            BasePath = basePath;
        }

        public string BasePath { get; }
    }

    /// <summary>The marked delegate parameter is run, if at all, while the method runs.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    [Conditional(AttributesConstants.CONDITIONAL_VALUE)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }
}
