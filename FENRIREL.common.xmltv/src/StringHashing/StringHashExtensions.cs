namespace StringHashing
{
    internal static class StringHashExtensions
    {
        // extension making use of FNV algorithm
        public static uint FnvHash(this string s)
        {
            var hash = default(uint);
            if (s != null)
            {
                // FNV-1a: each char is XORed in and the result is then multiplied by the FNV
                // prime, wrapping modulo 2^32. A null string hashes to 0, while an empty string
                // gives the offset basis.
                hash = 2166136261;  // 32-bit FNV offset basis
                for (var i = 0; i < s.Length; i++)
                    // XOR & multiply magic
                    hash = (s[i] ^ hash) * 16777619;
            }
            return hash;
        }
    }
}
