/*
 * Supplies fixed user-entered text that is both its display token and its output, whatever naming
 * data is passed in.
 */
namespace ALLATO.Common.DestinationNaming
{
    public class NameTokenUserString : NameTokenBase
    {
        public readonly string CustomString = string.Empty;

        public NameTokenUserString(string argString)
            : base(NameTokenType.UserString, null)
        {
            // A null argument is stored as an empty string.
            CustomString = argString ?? string.Empty;
        }

        public override string RetrieveString(NameGenerationData argData)
        {
            return CustomString;
        }

        public override string StringToken
        {
            get { return CustomString; }
        }
    }
}
