/*
 * Forwards reads, writes and Invoke to the object held in VipDevice.Current instead of opening a
 * port itself. OpenPort keeps the base default, so Init on this class always returns true.
 */
using System;
using Elvatix;

namespace Jalmevik.Forest
{
    public class n_device_make_nfc : n_device_make
    {
        public n_device_make_nfc()
            : base("")
        {
        }

        #region	虚拟方法

        public override VipDeviceStatus of_write(string as_data)
        {
            return VipDevice.Current.Write(as_data);
        }

        public override VipDeviceStatus of_read(ref string as_data)
        {
            return VipDevice.Current.Read(out as_data);
        }

        public override Object Invoke(String method, params Object[] args)
        {
            // Only the method name is passed on; args is not forwarded.
            return VipDevice.Current.Invoke(method);
        }

        #endregion
    }
}
