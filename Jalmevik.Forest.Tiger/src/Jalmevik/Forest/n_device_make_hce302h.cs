/*
 * Same HCE reader, but opened with track 2 density 1 instead of 0.
 */
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_hce302h : n_device_make_hce
    {
        public n_device_make_hce302h()
        {
            Track2_InBPI = 1;
        }
    }
}
