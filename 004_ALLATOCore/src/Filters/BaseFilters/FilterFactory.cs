/*
 * Builds a filter object for a filter category. CreateBaseFilter maps the category to a concrete
 * filter class, sets Category, picks an attribute the filter supports, sets Enabled and, when one
 * is given, sets the condition. CreateEnabledFilter and CreateFilter are the public entry points
 * and differ only in the Enabled flag. The BaseFilter overload builds a new filter from an
 * existing one's category, condition, attribute and enabled state.
 */
using System;
using ALLATO.ModelEntities.Filters;
using System.Linq;
namespace ALLATO.Core.Filters.BaseFilters
{
public static class FilterFactory
{
public static BaseFilter CreateEnabledFilter(FilterCategoryType argType)
{
return CreateBaseFilter(argType, null, null, true);
}
public static BaseFilter CreateFilter(FilterCategoryType argType)
{
return CreateBaseFilter(argType, null, null, false);
}
/// <summary>
/// Only Category, Condition, Attribute and Enabled are read from argFilter, and a newly created
/// filter object is returned.
/// </summary>
internal static BaseFilter CreateBaseFilter(BaseFilter argFilter)
{
return CreateBaseFilter(argFilter.Category, argFilter.Condition, argFilter.Attribute, argFilter.Enabled);
}
internal static BaseFilter CreateBaseFilter(FilterCategoryType argType,
object argCondition = null,
FilterAttributeType? argAttribute = null, bool argEnabled = false)
{
BaseFilter filter;
// Categories not listed below, None included, fall to the default case and get a StringFilter.
switch (argType)
{
case FilterCategoryType.Format:
case FilterCategoryType.ImageProperties:
case FilterCategoryType.PostProcessed:
case FilterCategoryType.Camera:
case FilterCategoryType.CameraLens:
case FilterCategoryType.ADJUSTED:
case FilterCategoryType.ANNOTATED:
case FilterCategoryType.CROPPED:
case FilterCategoryType.GEOTAGGED:
case FilterCategoryType.JPEG:
case FilterCategoryType.RAW:
case FilterCategoryType.MOVIE:
case FilterCategoryType.TIFF:
case FilterCategoryType.PNG:
case FilterCategoryType.Favorites:   // Yes (boolean)
case FilterCategoryType.Ignored:
case FilterCategoryType.Deleted:
case FilterCategoryType.HasFaces:
case FilterCategoryType.IsMultiShot:            
            filter = new BooleanFilter {Attribute = FilterAttributeType.Is};
            break;
        case FilterCategoryType.Color:
            filter = new ColorTagFilter();
            break;
        case FilterCategoryType.Rating:
            filter = new RatingFilter();
            break;
        case FilterCategoryType.TimeDate:
            filter = new DateFilter();
            break;
        case FilterCategoryType.GeoLocation:
            filter = new PlacesFilter();
            break;
        case FilterCategoryType.Orientation:
        case FilterCategoryType.WhiteBalance:
        case FilterCategoryType.ExposureProgram:
        case FilterCategoryType.FlashMode:
        case FilterCategoryType.DriveMode:
        case FilterCategoryType.ExposureMode:
        case FilterCategoryType.MeteringMode:
        case FilterCategoryType.MultiShotType:
            filter = new EnumFilter();
            break;
        case FilterCategoryType.ShutterSpeed:
        case FilterCategoryType.Aperture:
        case FilterCategoryType.ExposureCompensation:
        case FilterCategoryType.FocalLength:
        case FilterCategoryType.Iso:
        case FilterCategoryType.FlashCompensation:
        case FilterCategoryType.ImageWidth:
        case FilterCategoryType.ImageHeight:
        case FilterCategoryType.MultiShot:
        case FilterCategoryType.MultiShotTotal:
            filter = new NumericFilter();
            break;            
        case FilterCategoryType.Keywords:
            filter = new KeywordFilter();
            break;
        case FilterCategoryType.AssistedReview:
            filter = new AssistedReviewFilter();
            break;
        case FilterCategoryType.SubjectCode:
        case FilterCategoryType.IptcImageScene:
        case FilterCategoryType.VariantSupplementalCategories:
        case FilterCategoryType.GettyPersonality:
            filter = new StringListFilter();
            break;
        default:
            filter = new StringFilter();
            break;
    }
    // Category is set before Condition because NumericFilter.SetCondition reads Category to build
    // its display text.
    filter.Category = argType;        

    // A requested attribute is kept only if this filter type supports it. Otherwise None gets
    // Contains and every other category gets the first supported attribute, so an unsupported
    // request is replaced without an error. First throws if SupportedAttributes is empty.
    if (argAttribute != null && filter.SupportedAttributes.Contains(argAttribute.Value))
    {
        filter.Attribute = argAttribute.Value;
    }
    else if (argType == FilterCategoryType.None)
    {         
        filter.Attribute = FilterAttributeType.Contains;   
    }
    else
    {                
        filter.Attribute = filter.SupportedAttributes.First();
    }

    filter.Enabled = argEnabled;
    // When the condition is null, Condition is never assigned, so the filter keeps whatever
    // condition its constructor left.
    if (argCondition != null) 
    {
        filter.Condition = argCondition;
    }
    return filter;
}
}
}
