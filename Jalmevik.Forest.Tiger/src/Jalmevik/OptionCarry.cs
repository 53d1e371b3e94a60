// An ini file ([section], key=value, names ignore case); security strings are kept enciphered in it (xsec, fixed key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Jalmevik
{
    /// <summary>
    /// Keeps the whole file as a list of lines, so reads scan it and writes edit it in place,
    /// leaving comments, blank lines and order as they were; nothing reaches the disk until Save is
    /// called.
    /// </summary>
    public class OptionCarry
    {
        /// <summary>
        /// Every security string is enciphered and deciphered with this one key, so values written
        /// by SetSecurityString read back only through GetSecurityString.
        /// </summary>
        const string SecurityKey = "Jalmevik.OptionCarry.v3";
        readonly string is_file;
        readonly Encoding ie_encoding;
        readonly List<string> il_lines;

        public OptionCarry(string fileName)
        {
            is_file = fileName;
            Encoding le_enc;
            // The encoding found while reading is kept in ie_encoding, so the plain Save() writes
            // the file back in that same encoding.
            string ls_text = fencodings.ReadText(fileName, out le_enc);
            ie_encoding = le_enc;
            // CRLF is folded to LF before splitting, so files with either line ending give the
            // same lines and no entry keeps a stray '\r'.
            il_lines = new List<string>(ls_text.Replace("\r\n", "\n").Split('\n'));
            // A file ending in a newline splits into one extra empty entry; dropping it means
            // Save, which adds one closing CRLF, does not add a blank line on every round trip.
            if (il_lines.Count > 0 && il_lines[il_lines.Count - 1] == string.Empty) il_lines.RemoveAt(il_lines.Count - 1);
        }

        public List<string> Sections
        {
            get
            {
                // A fresh list in file order on every call, with duplicate headers listed as often
                // as they occur.
                List<string> ll_names = new List<string>();
                foreach (string ls_line in il_lines)
                {
                    string ls_name = SectionName(ls_line);
                    if (ls_name != null) ll_names.Add(ls_name);
                }
                return ll_names;
            }
        }

        public bool HasSection(string section)
        {
            return FindSection(section) >= 0;
        }

        public string GetString(string section, string key, string defaultValue = "")
        {
            int li_line = FindKey(section, key);
            // The value is everything after the first '=', trimmed, so "url = a=b" gives "a=b"; a
            // key present with nothing after '=' gives "" rather than defaultValue.
            return li_line < 0 ? defaultValue : il_lines[li_line].Substring(il_lines[li_line].IndexOf('=') + 1).Trim();
        }

        public int GetInt32(string section, string key, int defaultValue)
        {
            int li_value;
            // A missing key reaches TryParse as "", which fails, so missing and non-numeric values
            // both give defaultValue.
            return int.TryParse(GetString(section, key), out li_value) ? li_value : defaultValue;
        }

        /// <summary>
        /// A null value deletes the key's line; otherwise an existing line is replaced in place, a
        /// missing section is appended at the end after one blank separator line, and a new key in
        /// an existing section goes after its last non-blank line.
        /// </summary>
        public void SetString(string section, string key, string value)
        {
            int li_line = FindKey(section, key);
            if (value == null)
            {
                if (li_line >= 0) il_lines.RemoveAt(li_line);
                return;
            }
            string ls_line = key + "=" + value;
            if (li_line >= 0)
            {
                il_lines[li_line] = ls_line;
                return;
            }
            int li_section = FindSection(section);
            if (li_section < 0)
            {
                if (il_lines.Count > 0 && il_lines[il_lines.Count - 1].Trim() != string.Empty) il_lines.Add(string.Empty);
                il_lines.Add("[" + section + "]");
                il_lines.Add(ls_line);
                return;
            }
            // Example: for "[A]", "x=1", "", "[B]" the first loop stops at "[B]" and the second
            // backs off the blank line, so the new key lands after "x=1" and the blank line still
            // parts the sections.
            int li_end = li_section + 1;
            while (li_end < il_lines.Count && SectionName(il_lines[li_end]) == null) li_end++;
            while (li_end > li_section + 1 && il_lines[li_end - 1].Trim() == string.Empty) li_end--;
            il_lines.Insert(li_end, ls_line);
        }

        public string GetSecurityString(string section, string key)
        {
            string ls_value = GetString(section, key);
            // An empty value is returned as it is, without deciphering.
            if (ls_value == string.Empty) return ls_value;
            string ls_plain = xsec.v3decrypt(ls_value, SecurityKey);
            // When deciphering gives an empty string, the stored text is returned unchanged, so a
            // value written there in plain text still reads.
            return ls_plain == string.Empty ? ls_value : ls_plain;
        }

        public void SetSecurityString(string section, string key, string value)
        {
            // A null value removes the key, as SetString does.
            SetString(section, key, value == null ? null : xsec.v3encrypt(value, SecurityKey));
        }

        public void Save()
        {
            Save(ie_encoding, false);
        }

        public void Save(Encoding encoding, bool ab_createFolder)
        {
            if (ab_createFolder) Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(is_file)));
            // Lines are joined with CRLF and one closing CRLF is added; with ab_createFolder the
            // folder of the file's full path is created first.
            File.WriteAllText(is_file, string.Join("\r\n", il_lines) + "\r\n", encoding);
        }

        static string SectionName(string line)
        {
            string ls_line = line.Trim();
            // "[ Main ]" gives "Main"; any line not both starting with '[' and ending with ']'
            // after trimming gives null, which marks it as a section's content.
            return ls_line.StartsWith("[") && ls_line.EndsWith("]") ? ls_line.Substring(1, ls_line.Length - 2).Trim() : null;
        }

        int FindSection(string section)
        {
            for (int i = 0; i < il_lines.Count; i++)
                if (string.Equals(SectionName(il_lines[i]), section, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        int FindKey(string section, string key)
        {
            int li_section = FindSection(section);
            if (li_section < 0) return -1;
            // The scan stops at the next section header, so a key is searched only in its own
            // section.
            for (int i = li_section + 1; i < il_lines.Count && SectionName(il_lines[i]) == null; i++)
            {
                string ls_line = il_lines[i];
                int li_eq = ls_line.IndexOf('=');
                // Lines starting with ';' are skipped, as are lines whose '=' sits at position 0
                // (li_eq > 0); the key part is trimmed and compared without regard to case.
                if (li_eq > 0 && !ls_line.TrimStart().StartsWith(";") && string.Equals(ls_line.Substring(0, li_eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
