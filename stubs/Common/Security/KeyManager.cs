// A small working replacement for the outside library's key store: the user's own RSA key pair.
using System;
using System.IO;
using System.Security.Cryptography;
using com.garvilin.Common.IO;

namespace com.garvilin.Common.Security
{
    /// <summary>
    /// The user's own key pair, made on first use and kept in a file in the write path.
    /// </summary>
    public class KeyManager
    {
        public static KeyManager Instance { get; } = new KeyManager();

        /// <summary>The signer name that goes with the key.</summary>
        public string Name { get; set; }

        private Signature _signature;

        public Signature SignatureInfo
        {
            get
            {
                if (_signature == null)
                {
                    _signature = Load();
                }
                _signature.Name = Name;
                return _signature;
            }
        }

        private static Signature Load()
        {
            string path = System.IO.Path.Combine(PathManager.GetWritePath(), "WTEditor.key");
            if (!System.IO.File.Exists(path))
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    System.IO.File.WriteAllLines(path, new string[] {
                        Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()),
                        Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()) });
                }
            }
            string[] lines = System.IO.File.ReadAllLines(path);
            return new Signature() { PublicKey = lines[0], PrivateKey = lines[1] };
        }
    }
}
