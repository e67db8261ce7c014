// Stand-in for the maker's digital signature (ЭЦП) check of an icod with the maker's public key.
// That key and the signature provider are not to be had: this stand-in refuses every icod.
namespace IcodSignature
{
    public static class IcodSignatureVerifier
    {
        /// <summary>
        /// Checks the maker's signature of the icod data. Always refuses.
        /// </summary>
        public static bool Verify(byte[] data)
        {
            return false;
        }
    }
}
