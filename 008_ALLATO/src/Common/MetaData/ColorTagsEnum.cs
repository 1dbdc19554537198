/*
 * Color tags: None = 0 is the default, and the colors are numbered 1 to 7.
 */
namespace ALLATO.Common.MetaData
{
    public enum ColorTagsEnum
    {
        None = 0,
        Red = 1,
        Orange = 2,
        Yellow = 3,
        Green = 4,
        Blue = 5,
        Pink = 6,
        Purple = 7,
    }
}
