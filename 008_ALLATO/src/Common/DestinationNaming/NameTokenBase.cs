/*
 * Base for every name token, recording its type and the bracketed text used in tokenized strings,
 * while subclasses produce the generated text through RetrieveString.
 */
using System;
using System.Runtime.CompilerServices;

namespace ALLATO.Common.DestinationNaming
{
    public abstract class NameTokenBase : IEquatable<NameTokenBase>
    {
        public readonly NameTokenType Type;
        private readonly string m_stringToken;

        public abstract string RetrieveString(NameGenerationData argData);

        protected NameTokenBase(NameTokenType argType, string argStringToken)
        {
            Type = argType;

            // A null or empty token string is stored as empty rather than "[]"; "Date" is stored
            // as "[Date]".
            m_stringToken = string.IsNullOrEmpty(argStringToken)
                ? string.Empty
                : '[' + argStringToken + ']';
        }

        public virtual string StringToken
        {
            get { return m_stringToken; }
        }

        /// <summary>
        /// Tokens are equal when type and bracketed text match; subclass data such as counter
        /// digits is not compared.
        /// </summary>
        public bool Equals(NameTokenBase argOther)
        {
            return Type == argOther.Type && m_stringToken == argOther.m_stringToken;
        }
    }
}
