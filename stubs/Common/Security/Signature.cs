// A small working replacement for the outside library's signature: an RSA key and a signature value.
using System;
using System.Security.Cryptography;

namespace com.garvilin.Common.Security
{
    /// <summary>
    /// A signer's name and public key, with the signature value read from a file or, for the
    /// user's own key, the private key that signs.
    /// </summary>
    public class Signature
    {
        public string Name { get; set; }
        /// <summary>Base64 of the RSA public key (SubjectPublicKeyInfo).</summary>
        public string PublicKey { get; set; }
        /// <summary>Base64 of a signature value.</summary>
        public string Value { get; set; }
        /// <summary>Base64 of the RSA private key (PKCS#8); only the user's own key has it.</summary>
        public string PrivateKey { get; set; }

        public string ExtractPublicKey()
        {
            return PublicKey;
        }

        /// <summary>
        /// Signs the bytes with the private key and returns the signature in base64.
        /// </summary>
        public string Sign(byte[] data)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(PrivateKey), out _);
                return Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }
    }
}
