/*
 * The BAR device's opening always reports success without using li_port or setting devopen. Its
 * write only runs that check and then reports success, so the data goes nowhere. Reads fall
 * through to the base and return an empty id.
 */
using Elvatix;
using System.IO.Ports;

namespace Jalmevik.Forest
{
    public class n_device_make_bar : n_device_make
    {
        public n_device_make_bar()
            : base("")
        {
        }

        public override VipDeviceStatus OpenPort(int li_port)
        {
            if (this.devopen)
                return VipDeviceStatus.OpenSucceed;

            return VipDeviceStatus.OpenSucceed;
        }

        public override VipDeviceStatus CheckOpen()
        {
            return OpenPort(Port);
        }

        public override VipDeviceStatus of_write(string as_data)
        {
            VipDeviceStatus li_rc;
            li_rc = CheckOpen();
            if (li_rc != VipDeviceStatus.OpenSucceed) return li_rc;

            return VipDeviceStatus.OpenSucceed;
        }
    }
}
