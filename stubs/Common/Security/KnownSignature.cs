// A small working replacement for the outside library's list of known signers.
namespace com.garvilin.Common.Security
{
    /// <summary>
    /// Signers whose public key is fixed. No private key for them exists, so nothing can be saved
    /// under their names.
    /// </summary>
    public static class KnownSignature
    {
        /// <summary>The author name of the system's own files.</summary>
        public const string GarvilinSystem = "GarvilinSystem";

        private const string GarvilinSystemKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEApk5+3S63wjV32FrU1l7Satz98VreA5wIX/j1R9lvyvH6cIyo053/wjOPNpvCJwggnc2aEK401LpzWOi4QNglR5X+FT87Mn24UhZMYx4LfhivMbiuh/CWOXVuFEi6rfmgHiWBC7NzfUuO3VfWIJ9TP0ZQhzhed5mZyCsaplsOL5R/898F8CquX4Ag6XXRjw7haHqzMLCHvz2TdENPGsf5bVu5KyfiaqxObIzplIWnkj8nlgCgmgeKFpyAkpKK/7te8LcThD6TcNuApIwcg7JmicfCzY9iEXRwrbrndZHZylGPonos3cKFEKVE7/n6YbwnnxXB5DXsrT20gqfeZlJXbQIDAQAB";

        /// <summary>
        /// The fixed public key of a known author, null for any other.
        /// </summary>
        public static Signature GetPublicKey(string author)
        {
            if (author == GarvilinSystem)
            {
                return new Signature() { Name = GarvilinSystem, PublicKey = GarvilinSystemKey };
            }
            return null;
        }
    }
}
