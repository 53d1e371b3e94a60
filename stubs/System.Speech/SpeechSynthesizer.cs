// Stands in for System.Speech's SpeechSynthesizer (not in Mono): the text is spoken by espeak-ng, into the wave file SPEECH_WAVE_FILE names when it is set.
using System.Diagnostics;
using System.Text;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer
    {
        /// <summary>-10 (slowest) to 10 (fastest).</summary>
        public int Rate { get; set; }
        /// <summary>0 to 100.</summary>
        public int Volume { get; set; } = 100;

        /// <summary>Speaks the text and returns when it has been spoken.</summary>
        public void Speak(string textToSpeak)
        {
            ProcessStartInfo psi = new ProcessStartInfo("espeak-ng", "-v cmn -s " + (175 + Rate * 15) + " -a " + Volume * 2
                + (Environment.GetEnvironmentVariable("SPEECH_WAVE_FILE") is string ls_wave ? " -w \"" + ls_wave + "\"" : string.Empty))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(psi))
            {
                byte[] text = Encoding.UTF8.GetBytes(textToSpeak);
                p.StandardInput.BaseStream.Write(text, 0, text.Length);
                p.StandardInput.Close();
                p.WaitForExit();
            }
        }
    }
}
