// Stand-in for CryptoAdapterNS (the maker's scenario encryption library). Plain stand-in: no cipher is
// known here, so "decrypting" an .esce file copies its bytes unchanged.
namespace CryptoAdapterNS
{
    public class CryptoAdapter
    {
        /// <summary>Writes the decrypted content of <paramref name="src"/> to <paramref name="dst"/>.</summary>
        public void decrypt(string src, string dst)
        {
            System.IO.File.Copy(src, dst, true);
        }
    }
}
