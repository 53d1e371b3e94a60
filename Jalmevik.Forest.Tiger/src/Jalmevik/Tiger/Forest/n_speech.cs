/*
 * Base for speech engines in which every member is an empty virtual method for subclasses to fill
 * in. The constructor calls Init and increments a shared count of instances.
 */
using System.Media;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Jalmevik.Tiger.Forest
{
    public class n_speech
    {
        public bool __init = false;

        private static int __instances = 0;

        public n_speech()
        {
            System.Threading.Interlocked.Increment(ref __instances);
            this.Init();
        }

        ~n_speech()
        {
            // Only the finalizer that brings the shared count to zero calls Close.
            if (System.Threading.Interlocked.Decrement(ref __instances) == 0)
                this.Close();
        }

        public virtual void Init() { }

        public virtual void Speak(string as_text, string FileName = "") { }

        public virtual void Speak(string as_text, bool solidvoice) { }

        public virtual void TextToWav(string as_text, string filename) { }

        public virtual void Close() { }
    }
}
