using System.Media;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Jalmevik.Tiger.Forest
{
    /// <summary>
    /// Base for speech engines; every member is a no-op until overridden.
    /// </summary>
    public class n_speech
    {
        public bool __init = false;

        public n_speech()
        {
            // Calls the virtual Init from the constructor, so a subclass's Init runs before that
            // subclass's own constructor body.
            this.Init();
        }

        ~n_speech()
        {
            this.Close();
        }

        public virtual void Init() { }

        public virtual void Speak(string as_text, string FileName = "") { }

        public virtual void Speak(string as_text, bool solidvoice) { }

        public virtual void TextToWav(string as_text, string filename) { }

        public virtual void Close() { }
    }
}
