/*
 * Computes the SHA-1 digest of a byte buffer and returns it as a hexadecimal string, so the 20
 * digest bytes become 40 characters.
 */
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;

namespace ALLATO.Core.Utilities
{
    public static class HashGenerator
    {
        public static string SHA1Hash(byte[] argBuff)
        {
            using (SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider())
            {
                var hashedBytes = sha1Provider.ComputeHash(argBuff);
                SoapHexBinary soap = new SoapHexBinary(hashedBytes);

                return soap.ToString();
            }
        }
    }
}
