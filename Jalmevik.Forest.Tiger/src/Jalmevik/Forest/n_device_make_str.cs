/*
 * Shared base of the HCE and LK602 classes; it adds no behaviour of its own.
 */
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_str : n_device_make
    {
        public n_device_make_str()
            : base("")
        {
        }
    }
}
