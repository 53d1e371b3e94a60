/*
 * Turns text into speech through a native TTS library and either plays it or saves it as a WAV
 * file. Both public Speak overloads and TextToWav lead to the private Speak, which logs in if
 * needed, opens a session, feeds in the text, and polls audio chunks into a MemoryStream. Space
 * for a 44-byte header sits at the front of that stream and is filled in once the audio length is
 * known. The session id comes back as a pointer, and Ptr2Str turns it into the string that each
 * later session call takes. When solidvoice is set, the finished stream goes into a static cache
 * so the same text can be replayed without synthesis.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Media;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Jalmevik.Tiger.Forest
{
    public class n_speech_xf : n_speech
    {
        private static string AppID = "YOUR_APP_ID";

        /// <summary>
        /// Cache of generated audio keyed by exact text, shared by all instances and never emptied.
        /// </summary>
        private static readonly Dictionary<string, MemoryStream> _solid_voices = new Dictionary<string, MemoryStream>();

        /// <summary>
        /// Field order and sizes give the 44-byte canonical PCM WAV header that StructToBytes
        /// writes.
        /// </summary>
        struct WAVE_Header
        {
            public Int32 RIFF_ID;
            public Int32 File_Size;
            public Int32 RIFF_Type;
            public Int32 FMT_ID;
            public Int32 FMT_Size;
            public Int16 FMT_Tag;
            public UInt16 FMT_Channel;
            public Int32 FMT_SamplesPerSec;
            public Int32 AvgBytesPerSec;
            public UInt16 BlockAlign;
            public UInt16 BitsPerSample;
            public Int32 DATA_ID;
            public Int32 DATA_Size;
        };

        public override void Init()
        {
            int ret = 0;
            string login_params = "appid = " + AppID;
            // A failed login leaves __init false; Speak then tries the login again.
            ret = TTS.TTSDll.MSPLogin(string.Empty, string.Empty, login_params);
            if (ret != (int)TTS.Errors.MSP_SUCCESS) return;

            __init = true;
        }

        /// <summary>
        /// The base finalizer calls this when the instance count drops to zero, and any exception
        /// from the logout is discarded so it cannot escape that finalizer.
        /// </summary>
        public override void Close()
        {
                int ret = 0;
                try
                {
                    ret = TTS.TTSDll.MSPLogout();
                }
                catch { }
        }

        public override void Speak(string str, string FileName = "")
        {
            Speak(str, false, FileName);
        }

        public override void Speak(string str, bool solidvoice)
        {
            Speak(str, solidvoice, "");
        }

        private void Speak(string str, bool solidvoice, string FileName) {
            // The cache is used only when solidvoice is true. Neither public overload passes a
            // file name together with solidvoice, so a cache hit always plays and never writes a
            // file.
            if (solidvoice && _solid_voices.ContainsKey(str))
            {
                // The cached stream is rewound because an earlier playback left it at the end.
                MemoryStream stream = _solid_voices[str];
                stream.Position = 0;
                using (SoundPlayer player = new SoundPlayer(stream))
                {
                    player.Play();
                }
            }
            else
            {
                int ret = 0;
                string login_params = "appid = " + AppID;
                string text = str;
                uint audio_len = 0;
                TTS.SynthStatus synth_status = TTS.SynthStatus.TTS_FLAG_STILL_HAVE_DATA;
                // A login is attempted here only when Init or an earlier call did not set __init.
                if (!__init) ret = TTS.TTSDll.MSPLogin(string.Empty, string.Empty, login_params);
                if (ret != (int)TTS.Errors.MSP_SUCCESS)
                {
                    return;
                }
                else
                {
                    __init = true;
                }

                // Sample rate here must match the 16000 Hz, 16-bit mono values in getWave_Header.
                string ssb = "engine_type = local, voice_name = xiaoyan, text_encoding = GB2312, tts_res_path = fo|res\\tts\\xiaoyan.jet;fo|res\\tts\\common.jet, sample_rate = 16000, speed = 65, volume = 100, pitch = 50, rdn = 2";

                // The returned pointer refers to a zero-terminated session id string, which is
                // read again with Ptr2Str for every call below.
                IntPtr session_id = TTS.TTSDll.QTTSSessionBegin(ssb, ref ret);
                if (ret != (int)TTS.Errors.MSP_SUCCESS)
                {
                    return;
                }

                // Length is counted in the default ANSI code page, matching GB2312 in the session
                // parameters on such systems.
                ret = TTS.TTSDll.QTTSTextPut(Ptr2Str(session_id), text, (uint)Encoding.Default.GetByteCount(text), string.Empty);
                // On failure the method returns before any audio is gathered, so nothing is
                // played, written or cached.
                if (ret != (int)TTS.Errors.MSP_SUCCESS)
                {
                    return;
                }

                MemoryStream stream = new MemoryStream();
                // Space for the header is reserved with zeros and filled in once the data length
                // is known.
                byte[] placard = new byte[44];
                stream.Write(placard, 0, 44);
                while (true)
                {
                    // Each call hands back the next chunk. audio_len can be zero while synthesis
                    // is still running, which gives an empty array and writes nothing.
                    IntPtr data = TTS.TTSDll.QTTSAudioGet(Ptr2Str(session_id), ref audio_len, ref synth_status, ref ret);
                    byte[] data_bytes = new byte[audio_len];
                    if (audio_len != 0)
                    {
                        Marshal.Copy(data, data_bytes, 0, (int)audio_len);
                    }
                    stream.Write(data_bytes, 0, data_bytes.Length);

                    Thread.Sleep(50);

                    // The loop ends on the end-of-data flag or on any error code. Audio gathered
                    // before an error is still given a header and played or saved.
                    if (synth_status == TTS.SynthStatus.TTS_FLAG_DATA_END || ret != (int)TTS.Errors.MSP_SUCCESS)
                    {
                        break;
                    }
                }
                // Data length excludes the header, e.g. a 32044-byte stream gives 32000 data
                // bytes, about one second.
                WAVE_Header header = getWave_Header((int)stream.Length - 44);
                var header_bytes = StructToBytes(header);
                stream.Position = 0;
                stream.Write(header_bytes, 0, header_bytes.Length);
                stream.Position = 0;

                // The player is created before the branch but is used only when no file name is
                // given.
                SoundPlayer player = new SoundPlayer(stream);
                if (solidvoice)
                {
                    // The indexer replaces any earlier entry for the same text instead of throwing
                    // on a duplicate key.
                    _solid_voices[str] = stream;
                }


                if (!string.IsNullOrEmpty(FileName))
                {
                    // ToArray copies the whole buffer, header included, no matter where Position
                    // is.
                    File.WriteAllBytes(FileName, stream.ToArray());
                }
                else
                {
                    player.Play();
                }

                // Cached streams stay open for later replay, and only uncached ones are closed.
                if (!solidvoice)
                {
                    stream.Close();
                }

                // The session is ended only after the audio has been played or written, and not on
                // the early returns above.
                ret = TTS.TTSDll.QTTSSessionEnd(Ptr2Str(session_id), "");

            }
        }

        public override void TextToWav(string as_text, string filename) { Speak(as_text, false, filename); }



        /// <summary>
        /// Marshals the struct into unmanaged memory and copies those bytes back. The fields come
        /// out in declared order with no padding, so the header gives 44 bytes. The finally block
        /// frees the buffer even if marshalling throws.
        /// </summary>
        private static byte[] StructToBytes(object structure)
        {
            int size = Marshal.SizeOf(structure);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            byte[] bytes;
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                byte[] byteArray = new byte[size];
                Marshal.Copy(buffer, byteArray, 0, size);
                bytes = byteArray;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        /// <summary>
        /// With data_len 32000, File_Size is 32036. AvgBytesPerSec is 16000 samples × 2 bytes =
        /// 32000, and BlockAlign is 1 channel × 2 bytes = 2.
        /// </summary>
        private static WAVE_Header getWave_Header(int data_len)
        {
            WAVE_Header header = new WAVE_Header();
            // On a little-endian machine, reading the four ASCII bytes as an Int32 and marshalling
            // it back writes the tag characters in their original order.
            header.RIFF_ID = BitConverter.ToInt32(Encoding.ASCII.GetBytes("RIFF"), 0);
            // RIFF size counts everything after its own 8 bytes, which is data plus 36.
            header.File_Size = data_len + 36;
            header.RIFF_Type = BitConverter.ToInt32(Encoding.ASCII.GetBytes("WAVE"), 0);
            header.FMT_ID = BitConverter.ToInt32(Encoding.ASCII.GetBytes("fmt "), 0);
            header.FMT_Size = 16;
            header.FMT_Tag = 0x0001;
            header.FMT_Channel = 1;
            header.FMT_SamplesPerSec = 16000;
            header.AvgBytesPerSec = 16000 * 2;
            header.BlockAlign = 2;
            header.BitsPerSample = 16;
            header.DATA_ID = BitConverter.ToInt32(Encoding.ASCII.GetBytes("data"), 0);
            header.DATA_Size = data_len;
            return header;
        }

        /// <summary>
        /// 以零结尾的字符串指针转换为字符串
        /// </summary>
        public static string Ptr2Str(IntPtr p)
        {
            // Bytes are read one at a time up to the first zero byte, so p must be non-null and
            // zero-terminated. The result is decoded with the default ANSI code page.
            List<byte> buff = new List<byte>();
            while (Marshal.ReadByte(p) != 0)
            {
                buff.Add(Marshal.ReadByte(p));
                p += 1;
            }
            return Encoding.Default.GetString(buff.ToArray());
        }
    }
}
