/*
 * Where to publish: mobile and web together, web only, or mobile only.
 */
namespace ALLATO.Core.Interfaces;

public enum CapturePilotPublishToType
{
    MobileAndWeb,
    Web,
    Mobile
}
