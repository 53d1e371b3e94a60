// Layout of the card id in an M1 S50 block: digit count, up to 28 digits packed two to a byte, check byte; and the schema keys.
using System;
using System.Text;

namespace Elvatix
{
    public static class ElvatixSchema
    {
        /// <summary>
        /// Each call builds a new six-byte array, so a caller that changes its copy leaves the key
        /// seen by later callers as it was.
        /// </summary>
        public static byte[] GetM1S5SchemaKeyA()
        {
            return new byte[] { 0x4A, 0x56, 0x31, 0x35, 0x4D, 0x41 };
        }

        public static byte[] GetM1S5SchemaKeyB()
        {
            return new byte[] { 0x4A, 0x56, 0x31, 0x35, 0x4D, 0x42 };
        }

        /// <summary>
        /// Fills a 16-byte block: byte 0 holds the digit count, bytes 1 to 14 hold the digits two
        /// to a byte with the earlier digit in the high nibble, and byte 15 holds the check. "1234"
        /// gives 04 12 34 followed by zeros; "123" ends with 30, its last low nibble left zero.
        /// </summary>
        public static byte[] EncodeM1S5Block(string card_id)
        {
            if (card_id.Length == 0 || card_id.Length > 28 || !IsDigits(card_id))
                throw new ArgumentException("卡号须为1至28位数字：" + card_id);

            byte[] lb_block = new byte[16];
            lb_block[0] = (byte)card_id.Length;
            for (int li_i = 0; li_i < card_id.Length; li_i++)
                lb_block[1 + li_i / 2] |= (byte)((card_id[li_i] - '0') << (li_i % 2 == 0 ? 4 : 0));
            lb_block[15] = CheckByte(lb_block);
            return lb_block;
        }

        public static string DecodeM1S5Block(byte[] data)
        {
            int li_len = data[0];
            // A count outside 1 to 28, a check byte that does not match, or (below) a digit nibble
            // above 9 all give an empty string; data must hold at least 16 bytes because byte 15
            // is read.
            if (li_len == 0 || li_len > 28 || data[15] != CheckByte(data)) return string.Empty;

            StringBuilder ls_id = new StringBuilder();
            for (int li_i = 0; li_i < li_len; li_i++)
            {
                int li_digit = (data[1 + li_i / 2] >> (li_i % 2 == 0 ? 4 : 0)) & 0x0F;
                if (li_digit > 9) return string.Empty;
                ls_id.Append((char)('0' + li_digit));
            }
            return ls_id.ToString();
        }

        private static bool IsDigits(string as_text)
        {
            foreach (char lc in as_text)
                if (lc < '0' || lc > '9') return false;
            return true;
        }

        private static byte CheckByte(byte[] data)
        {
            // Starts from 0x5A and XORs bytes 0 to 14, so the check byte never covers itself.
            byte lb_check = 0x5A;
            for (int li_i = 0; li_i < 15; li_i++) lb_check ^= data[li_i];
            return lb_check;
        }
    }
}
