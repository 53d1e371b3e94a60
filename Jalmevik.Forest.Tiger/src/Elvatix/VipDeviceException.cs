// A failed card reader step: VipCode names the step, the driver's own code goes into the message.
using System;

namespace Elvatix
{
    public class VipDeviceException : Exception
    {
        public int VipCode { get; private set; }

        public VipDeviceException(int ai_vipcode, int ai_errcode, string as_message)
            : base(as_message + "(" + ai_errcode.ToString() + ")")
        {
            VipCode = ai_vipcode;
        }

        public static void Check(bool ab_okay, int ai_vipcode, int ai_errcode, string as_message)
        {
            if (!ab_okay) throw new VipDeviceException(ai_vipcode, ai_errcode, as_message);
        }
    }
}
