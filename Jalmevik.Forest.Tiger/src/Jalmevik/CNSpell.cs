// Chinese text helpers: pinyin initials (GB2312 level-1 characters, by code range) and amounts in capital figures.
using System;
using System.Text;

namespace Jalmevik
{
    public static class CNSpell
    {
        // First GB2312 code of each initial, A to Z without I, U, V; the last number ends the level-1 characters.
        static readonly int[] ii_starts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        /// <summary>
        /// Letter i covers codes from ii_starts[i] up to, but not including, ii_starts[i + 1],
        /// which is why the table has one entry more than this string.
        /// </summary>
        const string Initials = "abcdefghjklmnopqrstwxyz";
        const string Digits = "零壹贰叁肆伍陆柒捌玖";

        /// <summary>
        /// ASCII letters and digits pass through lower-cased, and other ASCII is dropped, so "Ab-3"
        /// gives "ab3". Any other character adds its initial only when its two-byte code, read high
        /// byte first, falls inside the table; otherwise it adds nothing.
        /// </summary>
        public static string GetSpellCode(string text)
        {
            StringBuilder lsb_code = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c)) lsb_code.Append(char.ToLower(c));
                    continue;
                }
                byte[] lb_gb = fencodings.GBK.GetBytes(c.ToString());
                if (lb_gb.Length != 2) continue;
                int li_code = lb_gb[0] * 256 + lb_gb[1];
                for (int i = 0; i < Initials.Length; i++)
                    if (li_code >= ii_starts[i] && li_code < ii_starts[i + 1]) { lsb_code.Append(Initials[i]); break; }
            }
            return lsb_code.ToString();
        }

        /// <summary>
        /// Rounds to cents away from zero, then spells the integer part in groups of four digits
        /// from the lowest, with the units 万, 亿 and 万亿; integer parts of up to 16 digits fit these
        /// units.
        /// </summary>
        public static string CmycurD(decimal amount)
        {
            string ls_sign = amount < 0 ? "负" : string.Empty;
            amount = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
            long ll_int = (long)Math.Floor(amount);
            int li_cents = (int)((amount - ll_int) * 100);
            string[] ls_groups = { string.Empty, "万", "亿", "万亿" };
            string[] ls_places = { string.Empty, "拾", "佰", "仟" };
            string ls_int = string.Empty;
            for (int li_group = 0; ll_int > 0; li_group++)
            {
                int li_part = (int)(ll_int % 10000);
                ll_int /= 10000;
                if (li_part == 0)
                {
                    // An all-zero group between written groups leaves a single 零, so 100000005
                    // becomes 壹亿零伍元整.
                    if (ll_int > 0 && ls_int != string.Empty && !ls_int.StartsWith("零")) ls_int = "零" + ls_int;
                    continue;
                }
                string ls_part = string.Empty;
                bool lb_zero = false;
                for (int p = 3, d = 1000; p >= 0; p--, d /= 10)
                {
                    int li_digit = li_part / d % 10;
                    // Leading zeros of a group are skipped. An inner run of zeros is marked and
                    // written as one 零 before the next digit, and trailing zeros write nothing, so
                    // 1005 gives 壹仟零伍.
                    if (li_digit == 0) { lb_zero = ls_part != string.Empty; continue; }
                    if (lb_zero) ls_part += "零";
                    lb_zero = false;
                    ls_part += Digits[li_digit] + ls_places[p];
                }
                // A group below 1000 that still has higher groups above it takes a leading 零, so
                // 10005 gives 壹万零伍.
                ls_int = (li_part < 1000 && ll_int > 0 ? "零" : string.Empty) + ls_part + ls_groups[li_group] + ls_int;
            }
            int li_jiao = li_cents / 10, li_fen = li_cents % 10;
            if (ls_int != string.Empty) ls_int += "元";
            if (li_cents == 0) return ls_sign + (ls_int == string.Empty ? "零元" : ls_int) + "整";
            // When there is no 角, a 零 stands before the 分 only if there is a yuan part: 1.05 gives
            // 壹元零伍分, 0.05 gives 伍分, and 12.30 gives 壹拾贰元叁角整.
            string ls_dec = li_jiao > 0 ? Digits[li_jiao] + "角" : (ls_int == string.Empty ? string.Empty : "零");
            ls_dec += li_fen > 0 ? Digits[li_fen] + "分" : "整";
            return ls_sign + ls_int + ls_dec;
        }
    }
}
