/*
 * Inherits the NFC class's forwarding of reads, writes and Invoke unchanged.
 */
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_mw : n_device_make_nfc
    {
        public n_device_make_mw()
        {
        }
    }
}
