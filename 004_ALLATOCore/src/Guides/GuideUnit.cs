/*
 * Units for guide positions, numbered 1 to 5; zero names no member.
 */
namespace ALLATO.Core.Guides;

public enum GuideUnit
{
    Millimeters = 1,
    Centimeters = 2,
    Inches = 3,
    Pixels = 4,
    Percentage = 5
}
