/*
 * Symmetric byte stream cipher built on a 32-bit pool. Every call resets the pool from a fixed
 * seed and the key, each byte is XORed with a mask drawn from the current and previous pool, and
 * the plaintext byte is then mixed into the pool, so encrypt and decrypt mirror each other.
 */
namespace com.amazon.topaz.Internal.binxml
{
    internal sealed class Crypto
    {
        private readonly sbyte[] key_;
        private int last_;
        private int pool_;

        public Crypto(sbyte[] key)
        {
            // Copies the key so that later changes to the caller's array do not alter the cipher.
            key_ = new sbyte[key.Length];
            for (var i = 0; i < key.Length; i++)
            {
                key_[i] = key[i];
            }
        }

        public void decrypt(sbyte[] data, int size)
        {
            init();
            for (var i = 0; i < size; i++)
            {
                data[i] = mangle(data[i]);
                involve(data[i]);
            }
        }

        public void encrypt(sbyte[] data)
        {
            init();
            for (var i = 0; i < data.Length; i++)
            {
                // Keeps the plaintext byte, because the pool must take the same bytes that decrypt
                // feeds after unmangling.
                var b = data[i];
                data[i] = mangle(data[i]);
                involve(b);
            }
        }

        private void init()
        {
            pool_ = -889200226;
            for (var i = 0; i < key_.Length; i++)
            {
                involve(key_[i]);
            }
        }

        private void involve(sbyte b)
        {
            var i = (int) (b & 0xff);
            last_ = pool_;
            pool_ = ((pool_ >> 7) * (pool_ >> 2) ^ i * i * 261103623);
        }

        private sbyte mangle(sbyte b)
        {
            return (sbyte) (b ^ pool_ >> 3 ^ last_ << 3);
        }
    }
}
