/*
 * Computes the CRC32 of the first len bytes of a buffer with a 256-entry lookup table. The table
 * is built per instance, either by an explicit init_crc32_tab call or on the first GetCrc32. A
 * second init call rebuilds the same table.
 */
using System;

namespace SelmeTro
{
    /// <summary>
    /// CRC32校验（IEEE 802.3，反射多项式 0xEDB88320，初值与结果异或 0xFFFFFFFF），
    /// 用于固件升级数据包。"123456789" 的校验值为 0xCBF43926。
    /// </summary>
    public class CByteCrc32
    {
        private const uint CRC32_POLY = 0xEDB88320;

        /// <summary>
        /// Null means not built yet; GetCrc32 checks this on every call.
        /// </summary>
        private uint[] crc32Table = null;

        /// <summary>
        /// 生成CRC32查找表，GetCrc32之前调用（未调用时GetCrc32会自己生成）
        /// </summary>
        public void init_crc32_tab()
        {
            // Each entry is its index run through eight reflected shift steps, XORing in the
            // polynomial whenever the dropped bit is 1; index 0 therefore stays 0.
            uint[] tab = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = (crc >> 1) ^ CRC32_POLY;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
                tab[i] = crc;
            }
            // Assigned only after every entry is filled, so the field never points at a half-built
            // table.
            crc32Table = tab;
        }

        /// <summary>
        /// 计算buffer前len个字节的CRC32
        /// </summary>
        public uint GetCrc32(byte[] buffer, uint len)
        {
            if (crc32Table == null)
            {
                init_crc32_tab();
            }
            // Returning 0 matches what the loop itself gives for no bytes, since 0xFFFFFFFF XOR
            // 0xFFFFFFFF is 0.
            if (buffer == null || len == 0)
            {
                return 0;
            }
            // A len shorter than the buffer checksums only that prefix; a longer one throws
            // instead of reading past the end.
            if (len > (uint)buffer.Length)
            {
                throw new ArgumentOutOfRangeException("len");
            }

            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < len; i++)
            {
                // One table lookup per byte: the low byte of the running value XOR the data byte
                // picks the entry, and the rest of the value shifts down eight bits.
                crc = crc32Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
