/*
 * Speaks text through a System.Speech SpeechSynthesizer that Init creates; both Speak overloads
 * ignore their second argument and block until speaking ends.
 */
using System.Media;

namespace Jalmevik.Tiger.Forest
{
    public class n_speech_Synthesizer:n_speech
    {
        /// <summary>
        /// C# runs this initializer before the base constructor calls Init, so it does not undo the
        /// synthesizer that Init creates.
        /// </summary>
        private System.Speech.Synthesis.SpeechSynthesizer synth = null;

        public override void Init()
        {
            synth = new System.Speech.Synthesis.SpeechSynthesizer();
            synth.Rate = 1;
            synth.Volume = 100;
        }

        public override void Speak(string as_text, string FileName = "") 
        {
            synth.Speak(as_text);
        }

        public override void Speak(string as_text, bool solidvoice) 
        {
            synth.Speak(as_text);
        }
    }
}
