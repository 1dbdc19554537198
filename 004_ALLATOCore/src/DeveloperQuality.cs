/*
 * Two developer quality levels whose values, 10 and 20, put Low below High.
 */
namespace ALLATO.Core;

public enum DeveloperQuality
{
    Low = 10,
    High = 20,
}
