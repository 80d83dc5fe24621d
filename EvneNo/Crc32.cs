/*
 * Computes a 32-bit CRC through the HashAlgorithm pipeline. A lookup table built once and shared
 * by all instances, from polynomial 0x1EDC6F41, drives a byte-at-a-time update in HashCore.
 * HashFinal emits the result as four big-endian bytes, which CrcValue reads back. The seed
 * inversion is applied at the start and end of every HashCore call, so consecutive blocks chain
 * into one running value.
 */
using System;
using System.Security.Cryptography;

namespace EvneNo {
    public class Crc32: HashAlgorithm {
        public const uint DefaultSeed = 0xFFFFFFFF;
        /// <summary>
        /// Filled lazily; a failed build leaves it null so the next HashCore tries again.
        /// </summary>
        static uint[] crcTable;
        uint crcValue;

        public override void Initialize() {
            crcValue = 0;
            InitTable();
        }

        static void InitTable() {
            if(crcTable != null) {
                return;
            }
            try {
                var table = new uint[256];
                for(uint i = 0; i <= 0xff; i++) {
                    // Each entry is computed MSB-first on the bit-reversed index and then reversed
                    // back, giving the table for the LSB-first update used in HashCore.
                    table[i] = Reflect(i, (char)8) << 24;
                    for(uint j = 0; j < 8; j++) {
                        table[i] = (table[i] << 1) ^
                                   ((table[i] & 0x80000000) != 0 ? 0x1EDC6F41u : 0);
                    }
                    table[i] = Reflect(table[i], (char)32);
                }
                crcTable = table;
            } catch {
                crcTable = null;
            }
        }

        /// <summary>
        /// Reverses the lowest bitCount bits of val, e.g. Reflect(1, 8) gives 0x80; bits above
        /// bitCount are dropped.
        /// </summary>
        static uint Reflect(uint val, char bitCount) {
            uint target = 0;
            for(uint i = 1; i < (bitCount + 1); i++) {
                if((val & 1) != 0) {
                    target |= 1u << (int)(bitCount - i);
                }
                val >>= 1;
            }
            return target;
        }
        protected override void HashCore(byte[] array, int ibStart, int cbSize) {
            if(array == null) {
                throw new ArgumentNullException(nameof(array));
            }
            if(crcTable == null) {
                Initialize();
            }
            // Undoing the final inversion left by the previous call lets several HashCore calls
            // act as one stream.
            crcValue ^= DefaultSeed;
            // ReSharper disable once LoopVariableIsNeverChangedInsideLoop
            for(; cbSize > 0; cbSize--) {
                crcValue = (crcTable[(crcValue ^ array[ibStart++]) & 0xff] ^ (crcValue >> 8));
            }
            crcValue ^= DefaultSeed;
        }

        protected override byte[] HashFinal() {
            HashValue = new[] {
                (byte)((crcValue >> 24) & 0xFF),
                (byte)((crcValue >> 16) & 0xFF),
                (byte)((crcValue >> 8) & 0xFF),
                (byte)(crcValue & 0xFF)
            };
            return HashValue;
        }

        /// <summary>
        /// Gets the 32 bit CRC value.
        /// </summary>
        public uint CrcValue {
            // Reads HashValue, so this is only meaningful after a hash has been computed.
            get {
                return ((uint)HashValue[0] << 24) | ((uint)HashValue[1] << 16) | ((uint)HashValue[2] << 8) |
                       HashValue[3];
            }
        }

        public override int HashSize {
            get { return 32; }
        }
    }
}
