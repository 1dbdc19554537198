/*
 * Empty marker message; receiving its type is the whole signal.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public class LicenseValidated
    {
    }
}
