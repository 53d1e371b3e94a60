// Stands in for the iFlytek speech engine wrapper (TTSDll): a login with an appid opens it, and each session's text is synthesized by espeak-ng into 16-bit mono PCM at the session's sample_rate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace TTS
{
    public enum Errors { MSP_SUCCESS = 0, MSP_ERROR_FAIL = -1 }

    public enum SynthStatus { TTS_FLAG_STILL_HAVE_DATA = 1, TTS_FLAG_DATA_END = 2 }

    public static class TTSDll
    {
        class Session { public IntPtr id, audio; public int rate; public string text; }

        static bool __login;
        static int __count;
        static readonly Dictionary<string, Session> __sessions = new Dictionary<string, Session>();

        public static int MSPLogin(string usr, string pwd, string parameters)
        {
            // Only the presence of an appid is checked: usr and pwd are ignored and nothing is
            // sent anywhere, whereas the real SDK checks the appid with its server.
            __login = Regex.IsMatch(parameters ?? string.Empty, @"appid\s*=\s*\S");
            return (int)(__login ? Errors.MSP_SUCCESS : Errors.MSP_ERROR_FAIL);
        }

        public static int MSPLogout()
        {
            int li_ret = (int)(__login ? Errors.MSP_SUCCESS : Errors.MSP_ERROR_FAIL);
            __login = false;
            return li_ret;
        }

        public static IntPtr QTTSSessionBegin(string parameters, ref int errorCode)
        {
            errorCode = (int)(__login ? Errors.MSP_SUCCESS : Errors.MSP_ERROR_FAIL);
            if (!__login) return IntPtr.Zero;
            Match m = Regex.Match(parameters, @"sample_rate\s*=\s*(\d+)");
            string ls_id = "tts" + (++__count);
            Session s = new Session { id = Marshal.StringToHGlobalAnsi(ls_id), rate = m.Success ? int.Parse(m.Groups[1].Value) : 16000 };
            __sessions[ls_id] = s;
            return s.id;
        }

        public static int QTTSTextPut(string sessionID, string textString, uint textLen, string parameters)
        {
            // textLen and parameters are ignored and the whole string is kept, whereas the real
            // SDK reads textLen bytes of the text.
            if (!__sessions.ContainsKey(sessionID) || string.IsNullOrEmpty(textString)) return (int)Errors.MSP_ERROR_FAIL;
            __sessions[sessionID].text = textString;
            return (int)Errors.MSP_SUCCESS;
        }

        /// <summary>The whole text in one piece: espeak-ng's 22050 Hz wave taken down to the session's rate.</summary>
        public static IntPtr QTTSAudioGet(string sessionID, ref uint audioLen, ref SynthStatus synthStatus, ref int errorCode)
        {
            audioLen = 0;
            synthStatus = SynthStatus.TTS_FLAG_DATA_END;
            errorCode = (int)Errors.MSP_ERROR_FAIL;
            if (!__sessions.TryGetValue(sessionID, out Session s) || s.text == null) return IntPtr.Zero;
            byte[] wave;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("espeak-ng", "-v cmn --stdout") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
                using (Process p = Process.Start(psi))
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] text = Encoding.UTF8.GetBytes(s.text);
                    p.StandardInput.BaseStream.Write(text, 0, text.Length);
                    p.StandardInput.Close();
                    p.StandardOutput.BaseStream.CopyTo(ms);
                    p.WaitForExit();
                    wave = ms.ToArray();
                }
            }
            catch (Exception) { return IntPtr.Zero; }
            int li_in = (wave.Length - 44) / 2, li_out = (int)((long)li_in * s.rate / 22050);
            byte[] pcm = new byte[li_out * 2];
            for (int i = 0; i < li_out; i++)
                Array.Copy(wave, 44 + (int)((long)i * 22050 / s.rate) * 2, pcm, i * 2, 2);
            s.audio = Marshal.AllocHGlobal(pcm.Length);
            Marshal.Copy(pcm, 0, s.audio, pcm.Length);
            s.text = null;
            audioLen = (uint)pcm.Length;
            errorCode = (int)Errors.MSP_SUCCESS;
            return s.audio;
        }

        public static int QTTSSessionEnd(string sessionID, string hints)
        {
            if (!__sessions.TryGetValue(sessionID, out Session s)) return (int)Errors.MSP_ERROR_FAIL;
            __sessions.Remove(sessionID);
            Marshal.FreeHGlobal(s.id);
            if (s.audio != IntPtr.Zero) Marshal.FreeHGlobal(s.audio);
            return (int)Errors.MSP_SUCCESS;
        }
    }
}
