/*
 * Adds nothing to the base class, so opening, reading and writing all use the default hooks that
 * report success.
 */
using Elvatix;

namespace Jalmevik.Forest
{
    public  class n_device_make_ic : n_device_make
    {
        public n_device_make_ic():base("")
        {
        }
    }
}
