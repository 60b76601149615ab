// Stand-in for the murmurhash package, which no registry here serves. It has only the members
// that EventTypeEnricher calls and hands the hashing on to HashDepot's MurmurHash3.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Murmur
{
    /// <summary>
    /// Creates the 32-bit MurmurHash3 algorithm.
    /// </summary>
    public static class MurmurHash
    {
        /// <summary>
        /// Returns a 32-bit MurmurHash3 hash algorithm with the given seed; every implementation
        /// here is managed.
        /// </summary>
        public static Murmur32 Create32(uint seed = 0, bool managed = true)
        {
            return new Murmur32(seed);
        }
    }

    /// <summary>
    /// 32-bit MurmurHash3 as a HashAlgorithm; the hash is the four little-endian bytes of the
    /// value.
    /// </summary>
    public class Murmur32 : HashAlgorithm
    {
        private readonly uint _seed;
        private readonly MemoryStream _buffer = new MemoryStream();

        /// <summary>
        /// Creates the algorithm with its seed.
        /// </summary>
        public Murmur32(uint seed)
        {
            _seed = seed;
            HashSizeValue = 32;
        }

        /// <summary>
        /// Starts a new hash.
        /// </summary>
        public override void Initialize()
        {
            _buffer.SetLength(0);
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _buffer.Write(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            uint hash = HashDepot.MurmurHash3.Hash32(_buffer.ToArray(), _seed);
            _buffer.SetLength(0);
            return BitConverter.GetBytes(hash);
        }
    }
}
