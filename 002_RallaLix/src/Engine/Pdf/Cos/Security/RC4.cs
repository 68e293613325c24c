/*
 * Applies the RC4 stream cipher. The key schedule permutes a 256-entry table using the key bytes,
 * and the output loop XORs each data byte with the next keystream byte. XOR undoes itself, so the
 * same call both encrypts and decrypts, and it writes into a new array.
 */
namespace RallaLix.Engine.Pdf.Cos.Security
{
    public sealed class RC4
    {
        private RC4()
        {
        }

        public static sbyte[] Process(sbyte[] key, sbyte[] data)
        {
            // An empty key leaves the data unchanged and returns a copy of it.
            if (key.Length == 0)
            {
                return (sbyte[]) data.Clone();
            }
            int[] perm = new int[256];
            for (int i = 0; i < 256; i++)
            {
                perm[i] = i;
            }
            int rot = 0;
            for (int i_1 = 0; i_1 < 256; i_1++)
            {
                // Key bytes are read unsigned, so a byte of -1 counts as 255. Because + binds
                // tighter than &, the whole sum is reduced mod 256.
                rot = rot + perm[i_1] + (key[i_1 % key.Length] & unchecked((int)(0xff))) &
                       unchecked((int)(0xff));
                int swap = perm[i_1];
                perm[i_1] = perm[rot];
                perm[rot] = swap;
            }
            sbyte[] result = new sbyte[data.Length];
            int i_2 = 0;
            rot = 0;
            for (int m = 0; m < data.Length; m++)
            {
                i_2 = i_2 + 1 & unchecked((int)(0xff));
                rot = rot + perm[i_2] & unchecked((int)(0xff));
                int swap = perm[i_2];
                perm[i_2] = perm[rot];
                perm[rot] = swap;
                int n = perm[perm[i_2] + perm[rot] & unchecked((int)(0xff))];
                // The mask keeps the data byte in 0..255 before the XOR, and the cast back to
                // sbyte keeps the low 8 bits.
                result[m] = unchecked((sbyte)(data[m] & unchecked((int)(0xff)) ^ n));
            }
            return result;
        }
    }
}
