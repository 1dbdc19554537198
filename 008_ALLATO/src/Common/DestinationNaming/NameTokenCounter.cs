/*
 * Formats the counter value as a zero-padded integer of at least Digits digits, with a display
 * token that states the digit count.
 */
using ALLATO.Common.Resources;

namespace ALLATO.Common.DestinationNaming
{
    public class NameTokenCounter : NameTokenBase
    {
        public readonly int Digits = 3;
        private readonly string m_fmt = "D3";

        public NameTokenCounter(int argDigits) : base(NameTokenType.Counter, CreateStringToken(argDigits))
        {
            Digits = argDigits;
            // Example: Digits 4 gives "D4", so a CounterValue of 7 becomes "0007". Longer values
            // such as 12345 are not truncated.
            m_fmt = "D" + Digits.ToString();
        }

        public override string RetrieveString(NameGenerationData argData)
        {
            return argData.CounterValue.ToString(m_fmt);
        }

        private static string CreateStringToken(int argDigits)
        {
            return string.Format(I18N.STRING_TOKEN_COUNTER, argDigits);
        }
    }
}
