// The program's shared helpers: checks of text, SQL where-clauses, files, the local PC and the self-update.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Jalmevik
{
    /// <summary>
    /// Stateless helpers except for the update interval in ii_update_minutes; the SQL ones search a
    /// masked copy of the text so that positions found there index the original.
    /// </summary>
    public static class base_function
    {
        public static readonly string DevelopmentComputer = string.Empty;

        /// <summary>
        /// Minimum minutes between update checks, set by GetUpdatePackage(int); at 0 every call
        /// checks.
        /// </summary>
        static int ii_update_minutes = 0;

        public static bool IsNumber(string text)
        {
            decimal ld_value;
            // Accepts an optional sign, one decimal point and surrounding blanks in the invariant
            // culture: " -3.5 " passes, while "1,5", "1e3" and "1,000" do not; null or blank is
            // false.
            return !string.IsNullOrWhiteSpace(text) && decimal.TryParse(text,
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.InvariantCulture, out ld_value);
        }

        public static bool IsDateTime(string text)
        {
            DateTime ldt_value;
            // Parsed with the invariant culture, so in slashed forms the month comes before the
            // day; IsDate uses this same check, so a time part is allowed there too.
            return !string.IsNullOrWhiteSpace(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out ldt_value);
        }

        public static bool IsDate(string text)
        {
            return IsDateTime(text);
        }

        public static bool IsEmailAddress(string text)
        {
            return text != null && Regex.IsMatch(text.Trim(), @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        public static bool IsMobilePhone(string text)
        {
            // After trimming, exactly eleven digits, the first 1 and the second 3 to 9.
            return text != null && Regex.IsMatch(text.Trim(), @"^1[3-9]\d{9}$");
        }

        public static string GenerateGUID()
        {
            // Default 36-character form with hyphens, in capitals.
            return Guid.NewGuid().ToString().ToUpper();
        }

        public static int gf_posdegree(string text, string sub)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(sub)) return 0;
            // Counts non-overlapping occurrences from the length lost by removing them: "a,b,c"
            // with "," loses 2 characters, 2/1 = 2; null or empty input gives 0.
            return (text.Length - text.Replace(sub, string.Empty).Length) / sub.Length;
        }

        /// <summary>
        /// Turns a value into an SQL literal: null and DBNull give NULL, bool gives 1 or 0, and
        /// numbers use the invariant culture so 1.5 never becomes 1,5.
        /// </summary>
        public static string AddToSQLString(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is bool) return (bool)value ? "1" : "0";
            // Text-like values are quoted after doubling backslashes and single quotes: it's
            // becomes 'it''s'.
            if (value is string || value is DateTime || value is g.xdic || value is System.Collections.IEnumerable)
                return "'" + g.xdic.ToText(value).Replace("\\", "\\\\").Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the last character of code with a check digit over the others, weighted
        /// 3,1,3,... from the right. For 1234567x: 7*3+6+5*3+4+3*3+2+1*3 = 60, (10-0)%10 = 0,
        /// giving 12345670. code needs at least one character.
        /// </summary>
        public static string GetBarcode(string code)
        {
            int li_sum = 0;
            int li_len = code.Length - 1;
            for (int i = 0; i < li_len; i++)
                li_sum += (code[li_len - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
            return code.Substring(0, li_len) + ((10 - li_sum % 10) % 10).ToString();
        }

        /// <summary>
        /// Row and column are 1-based over lines and tabs; out of range gives an empty string, and
        /// null text is one empty row.
        /// </summary>
        public static string GetCellFromString(string text, int row, int column)
        {
            string[] ls_rows = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            if (row < 1 || row > ls_rows.Length) return string.Empty;
            string[] ls_cells = ls_rows[row - 1].Split('\t');
            return column < 1 || column > ls_cells.Length ? string.Empty : ls_cells[column - 1];
        }

        #region SQL where-clauses
        /// <summary>
        /// Adds condition to the first SELECT only: a UNION found outside quotes and parentheses
        /// cuts the text, and the rest is appended unchanged.
        /// </summary>
        public static string gf_add_where(string sql, string condition)
        {
            if (string.IsNullOrWhiteSpace(condition) || string.IsNullOrEmpty(sql)) return sql;
            List<int> ll_unions = Unions(Mask(sql));
            if (ll_unions.Count > 0) return AddWhere(sql.Substring(0, ll_unions[0]), condition) + sql.Substring(ll_unions[0]);
            return AddWhere(sql, condition);
        }

        /// <summary>
        /// Like gf_add_where but per UNION part: ai_part 0 adds to every part, n only to the n-th,
        /// counted from 1. For select a from x union all select a from y with part 2, only the
        /// second select gets it.
        /// </summary>
        public static string gf_add_where_union(string sql, string condition, int ai_part)
        {
            if (string.IsNullOrWhiteSpace(condition) || string.IsNullOrEmpty(sql)) return sql;
            List<int> ll_cuts = Unions(Mask(sql));
            // A leading 0 turns the cut list into the start of every part; each later part begins
            // with its union keyword.
            ll_cuts.Insert(0, 0);
            StringBuilder lsb_sql = new StringBuilder();
            for (int i = 0; i < ll_cuts.Count; i++)
            {
                string ls_part = sql.Substring(ll_cuts[i], (i + 1 < ll_cuts.Count ? ll_cuts[i + 1] : sql.Length) - ll_cuts[i]);
                if (i > 0)
                {
                    // The union or union all keyword is copied as it is, so AddWhere sees only the
                    // select behind it.
                    Match lm_union = Regex.Match(ls_part, @"^union(\s+all)?\b", RegexOptions.IgnoreCase);
                    lsb_sql.Append(lm_union.Value);
                    ls_part = ls_part.Substring(lm_union.Length);
                }
                lsb_sql.Append(ai_part == 0 || ai_part == i + 1 ? AddWhere(ls_part, condition) : ls_part);
            }
            return lsb_sql.ToString();
        }

        /// <summary>
        /// Table names from the first FROM outside parentheses up to the first clause keyword or
        /// semicolon: split at commas and join, the leading word of each item kept unless it is a
        /// join word. select * from a x left join b y on ... gives a, or a,b with ai_count 2; no
        /// FROM gives an empty string.
        /// </summary>
        public static string gf_get_sqltable(string sql, int ai_count = 1)
        {
            string ls_masked = Mask(sql);
            Match lm_from = Regex.Match(ls_masked, @"\bfrom\b", RegexOptions.IgnoreCase);
            if (!lm_from.Success) return string.Empty;
            int li_start = lm_from.Index + lm_from.Length;
            Match lm_end = Regex.Match(ls_masked.Substring(li_start), @"\b(where|group\s+by|having|order\s+by|limit|union|for\s+update)\b|;", RegexOptions.IgnoreCase);
            // lm_end.Index counts from li_start, which is why it serves directly as the length.
            string ls_from = ls_masked.Substring(li_start, lm_end.Success ? lm_end.Index : ls_masked.Length - li_start);
            List<string> ll_tables = new List<string>();
            foreach (string ls_item in Regex.Split(ls_from, @",|\bjoin\b", RegexOptions.IgnoreCase))
            {
                Match lm_name = Regex.Match(ls_item, @"^\s*([\w.`]+)");
                if (lm_name.Success && !Regex.IsMatch(lm_name.Groups[1].Value, @"^(left|right|inner|outer|cross|full|straight_join)$", RegexOptions.IgnoreCase))
                    ll_tables.Add(lm_name.Groups[1].Value.Replace("`", string.Empty));
            }
            return string.Join(",", ll_tables.Take(ai_count));
        }

        /// <summary>
        /// Puts condition after the last WHERE outside quotes and parentheses, or adds where 1=1,
        /// ahead of the first group by, having, order by, limit, for update or trailing semicolon.
        /// A condition not starting with and/or gets and. select * from t order by id with a=1
        /// gives select * from t where 1=1 and a=1 order by id.
        /// </summary>
        static string AddWhere(string sql, string condition)
        {
            string ls_cond = condition.Trim();
            if (!Regex.IsMatch(ls_cond, @"^(and|or)\b", RegexOptions.IgnoreCase)) ls_cond = "and " + ls_cond;
            string ls_masked = Mask(sql);
            // Searching right to left with subqueries masked finds the outer query's WHERE.
            Match lm_where = Regex.Match(ls_masked, @"\bwhere\b", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            int li_from = lm_where.Success ? lm_where.Index : 0;
            Match lm_tail = Regex.Match(ls_masked.Substring(li_from), @"\b(group\s+by|having|order\s+by|limit|for\s+update)\b|;\s*$", RegexOptions.IgnoreCase);
            // Without a tail clause the condition goes at the very end.
            int li_pos = lm_tail.Success ? li_from + lm_tail.Index : sql.Length;
            string ls_add = (lm_where.Success ? " " : " where 1=1 ") + ls_cond + " ";
            return sql.Substring(0, li_pos).TrimEnd() + ls_add + sql.Substring(li_pos);
        }

        static List<int> Unions(string masked)
        {
            return Regex.Matches(masked, @"\bunion\b", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Index).ToList();
        }

        /// <summary>
        /// Returns text of the same length with quoted text (quotes and backslash escapes included)
        /// and everything in parentheses turned into spaces, so keyword searches skip literals and
        /// subqueries while indexes still match sql.
        /// </summary>
        static string Mask(string sql)
        {
            char[] lc_out = sql.ToCharArray();
            int li_depth = 0;
            char lc_quote = '\0';
            for (int i = 0; i < lc_out.Length; i++)
            {
                char c = sql[i];
                if (lc_quote != '\0')
                {
                    // A backslash blanks itself and the next character, so an escaped quote does
                    // not end the literal.
                    if (c == '\\') { lc_out[i] = ' '; if (i + 1 < lc_out.Length) lc_out[++i] = ' '; continue; }
                    if (c == lc_quote) lc_quote = '\0';
                    lc_out[i] = ' ';
                    continue;
                }
                if (c == '\'' || c == '"' || c == '`') { lc_quote = c; lc_out[i] = ' '; continue; }
                // The parentheses themselves are blanked too; a ) with no open ( stays.
                if (c == '(') li_depth++;
                if (li_depth > 0) lc_out[i] = ' ';
                if (c == ')' && li_depth > 0) li_depth--;
            }
            return new string(lc_out);
        }
        #endregion

        #region files
        public static zgFile GetFileInfo(string fileName)
        {
            // Only path is filled: the folder of the full file name, with relative names resolved
            // against the current folder.
            return new zgFile { path = Path.GetDirectoryName(Path.GetFullPath(fileName)) };
        }

        public static long GetFileLength(string fileName)
        {
            // A missing file counts as 0 bytes.
            return File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
        }

        public static string ReadAllFormatText(string fileName)
        {
            System.Text.Encoding le_enc;
            // The encoding that fencodings reports is dropped; only the text comes back.
            return fencodings.ReadText(fileName, out le_enc);
        }

        public static string readFile(string fileName)
        {
            return ReadAllFormatText(fileName);
        }

        public static void ue_writeFile(string fileName, string text)
        {
            string ls_dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(ls_dir);
            // Creates missing folders first and writes UTF-8 without a byte-order mark; null text
            // gives an empty file.
            File.WriteAllText(fileName, text ?? string.Empty, new UTF8Encoding(false));
        }

        public static List<string> GetDirectoryFileList(string path, string pattern, SearchOption option)
        {
            // A missing folder gives an empty list instead of an exception.
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern, option).ToList() : new List<string>();
        }

        public static void DeleteFile(string path, string pattern)
        {
            // Top folder only; a file that is locked or denied is left and the others still go.
            foreach (string ls_file in GetDirectoryFileList(path, pattern, SearchOption.TopDirectoryOnly))
            {
                try { File.Delete(ls_file); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        public static void DeleteDirectory(string path)
        {
            // Removes the folder with all it holds; failures are ignored.
            try { if (Directory.Exists(path)) Directory.Delete(path, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        #endregion

        #region the local PC
        public static string GetLocalComputerName()
        {
            return Environment.MachineName;
        }

        public static string GetLocalIPAddress()
        {
            return LocalAddresses().FirstOrDefault() ?? "127.0.0.1";
        }

        public static string GetLocalIPAddressList()
        {
            return string.Join(",", LocalAddresses());
        }

        public static string GetMac()
        {
            return LocalMacs().FirstOrDefault() ?? string.Empty;
        }

        public static string GetLocalMacList()
        {
            return string.Join(",", LocalMacs());
        }

        static IEnumerable<NetworkInterface> UpInterfaces()
        {
            // Adapters that are up and not loopback; both the address and the MAC lists start
            // here.
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        static List<string> LocalAddresses()
        {
            return UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address))
                .Select(a => a.Address.ToString()).ToList();
        }

        static List<string> LocalMacs()
        {
            // Only 6-byte hardware addresses, as upper-case hex pairs joined by hyphens such as
            // 00-1A-2B-3C-4D-5E; adapters without one are left out.
            return UpInterfaces().Select(n => n.GetPhysicalAddress().GetAddressBytes()).Where(b => b.Length == 6)
                .Select(b => string.Join("-", b.Select(x => x.ToString("X2")))).ToList();
        }

        public static bool ping(string host)
        {
            try
            {
                // Waits at most 500 ms; a ping error or an invalid state counts as unreachable,
                // and other exceptions pass to the caller.
                using (Ping lo_ping = new Ping()) return lo_ping.Send(host, 500).Status == IPStatus.Success;
            }
            catch (PingException) { return false; }
            catch (InvalidOperationException) { return false; }
        }

        public static bool PrinterExists(string printerName)
        {
            // Case-insensitive match against the installed printer names; any failure counts as
            // not found.
            try { return PrinterSettings.InstalledPrinters.Cast<string>().Any(p => string.Equals(p, printerName, StringComparison.OrdinalIgnoreCase)); }
            catch (Exception) { return false; }
        }

        public static string GetRemoteDestopID(string program)
        {
            // Looks under HKLM SOFTWARE\<program> and then under its WOW6432Node view; teamviewer
            // is matched in any letter case.
            string[] ls_keys = program.ToLower() == "teamviewer"
                ? new[] { @"SOFTWARE\TeamViewer", @"SOFTWARE\WOW6432Node\TeamViewer" }
                : new[] { @"SOFTWARE\" + program, @"SOFTWARE\WOW6432Node\" + program };
            foreach (string ls_key in ls_keys)
            {
                try
                {
                    using (Microsoft.Win32.RegistryKey lk_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ls_key))
                    {
                        // ClientID is preferred over ID; the first key holding either wins,
                        // unreadable keys are skipped, and finding none gives an empty string.
                        object lo_id = lk_key == null ? null : lk_key.GetValue("ClientID") ?? lk_key.GetValue("ID");
                        if (lo_id != null) return lo_id.ToString();
                    }
                }
                catch (Exception) { }
            }
            return string.Empty;
        }

        public static void KeyPress(string key)
        {
            // Wraps the key in SendKeys braces, so enter becomes {ENTER}; it goes to the active
            // window.
            SendKeys.Send("{" + key.ToUpper() + "}");
        }
        #endregion

        #region self-update
        /// <summary>
        /// Sets the interval only; the check itself is the other overload.
        /// </summary>
        public static void GetUpdatePackage(int minutes)
        {
            ii_update_minutes = minutes;
        }

        public static void GetUpdatePackage(string server, int port)
        {
            string ls_dir = Path.Combine(NoName.ApplicationPath, "update");
            string ls_stamp = Path.Combine(ls_dir, "lastcheck");
            // The stamp file's write time limits checks: with 30 minutes set and a stamp 10
            // minutes old, nothing happens.
            if (File.Exists(ls_stamp) && File.GetLastWriteTime(ls_stamp).AddMinutes(ii_update_minutes) > DateTime.Now) return;
            try
            {
                Directory.CreateDirectory(ls_dir);
                // The stamp is written before the request, so a failed or unanswered request still
                // waits a full interval.
                File.WriteAllText(ls_stamp, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The request names the module file, escaped for the query string, and this
                // assembly's version.
                string ls_url = string.Format("http://{0}:{1}/Server/Update/Package?appname={2}&version={3}", server, port,
                    Uri.EscapeDataString(NoName.ModuleFileName), Assembly.GetExecutingAssembly().GetName().Version);
                HttpWebRequest lo_req = (HttpWebRequest)WebRequest.Create(ls_url);
                lo_req.Timeout = 3000;
                using (HttpWebResponse lo_resp = (HttpWebResponse)lo_req.GetResponse())
                using (MemoryStream lm_data = new MemoryStream())
                {
                    lo_resp.GetResponseStream().CopyTo(lm_data);
                    byte[] lb_zip = lm_data.ToArray();
                    // Only a 200 answer of at least 4 bytes starting with PK, the zip signature,
                    // is kept; anything else leaves no package.
                    if (lo_resp.StatusCode != HttpStatusCode.OK || lb_zip.Length < 4 || lb_zip[0] != 'P' || lb_zip[1] != 'K') return;
                    // Saved under the name AutoUpdate looks for.
                    File.WriteAllBytes(Path.Combine(ls_dir, NoName.ModuleFileName + ".zip"), lb_zip);
                }
            }
            catch (WebException) { }
            catch (IOException) { }
            catch (UriFormatException) { }
        }

        /// <summary>
        /// Applies a downloaded package: true means this process goes on running, false means a new
        /// copy of the exe has been started.
        /// </summary>
        public static bool AutoUpdate()
        {
            string ls_zip = Path.Combine(NoName.ApplicationPath, "update", NoName.ModuleFileName + ".zip");
            if (!File.Exists(ls_zip)) return true;
            try
            {
                using (ZipArchive lz_zip = ZipFile.OpenRead(ls_zip))
                    foreach (ZipArchiveEntry le_entry in lz_zip.Entries)
                    {
                        // Folder entries are skipped; folders are made from each file's path
                        // instead.
                        if (le_entry.Name == string.Empty) continue;
                        string ls_target = Path.Combine(NoName.ApplicationPath, le_entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(ls_target));
                        if (File.Exists(ls_target))
                        {
                            if (File.Exists(ls_target + ".tmp")) File.Delete(ls_target + ".tmp");
                            // An existing file is moved aside as .tmp, after any older .tmp is
                            // removed, so the new file can take its name even when the old one is
                            // the running exe or a loaded library.
                            File.Move(ls_target, ls_target + ".tmp");
                        }
                        le_entry.ExtractToFile(ls_target);
                    }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                // The error is logged and the old program carries on; files already replaced stay
                // replaced.
                g.xerr.save(ex, true);
                return true;
            }
            finally
            {
                // The package is deleted whether or not it was applied, so a broken one is not
                // tried again.
                try { File.Delete(ls_zip); } catch (IOException) { }
            }
            string ls_exe = Application.ExecutablePath;
            // Under Mono the exe is started through the mono runtime with its path quoted;
            // otherwise it is started directly.
            if (Type.GetType("Mono.Runtime") != null) Process.Start("mono", "\"" + ls_exe + "\"");
            else Process.Start(ls_exe);
            return false;
        }
        #endregion
    }
}
