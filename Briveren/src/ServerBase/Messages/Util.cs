/*
 * RC4 stream cipher applied in place to a slice of an array, keyed by a key with a seed appended.
 * Because it XORs with a keystream, the same call both encrypts and decrypts. MessageContainer and
 * its deserializer use it with matching key, seed and start of the encrypted range.
 */
using System;

namespace Briveren.ServerBase.Messages
{
    public class Util
    {
        public static void RC4(ref byte[] bytes, int offset, int length, byte[] originalKey, byte[] seed)
        {
            var s = new byte[256];
            var k = new byte[256];
            byte temp;
            int i;
            int j;
            // Appending the seed gives each container its own key schedule.
            byte[] key = Combine(originalKey, seed);
            var keyLength = key.GetLength(0);


            for (i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
                k[i] = key[i % keyLength];
            }
            j = 0;

            // Key scheduling permutes s using the repeated key bytes in k.
            for (i = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i]) % 256;
                temp = s[i];
                s[i] = s[j];
                s[j] = temp;
            }

            i = j = 0;
            // XORs the keystream over length bytes starting at offset. The state is rebuilt on
            // every call, so each call starts a fresh keystream.
            for (var x = 0; x < length; x++)
            {
                i = (i + 1) % 256;
                j = (j + s[i]) % 256;
                temp = s[i];
                s[i] = s[j];
                s[j] = temp;
                int t = (s[i] + s[j]) % 256;
                bytes[x + offset] ^= s[t];
            }
        }


        /// <summary>
        /// Returns a new array holding first followed by second.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }
    }
}
