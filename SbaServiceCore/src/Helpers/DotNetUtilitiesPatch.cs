using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace SbaServiceCore.Helpers
{
    public static class DotNetUtilitiesPatch
    {
        /// <summary>
        /// Like DotNetUtilities.ToRSA, but the key is kept in the machine key store rather than the
        /// user's, so that a service can use the certificate that carries it.
        /// </summary>
        public static RSA ToRSA(RsaPrivateCrtKeyParameters privateKey)
        {
            var cspParameters = new CspParameters
            {
                KeyContainerName = Guid.NewGuid().ToString(),
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            var rsa = new RSACryptoServiceProvider(cspParameters);
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(privateKey));
            return rsa;
        }
    }
}
