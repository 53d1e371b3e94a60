// Base of every card reader: the shared reader that the NFC models forward to, and the calls each model answers.
namespace Elvatix
{
    public abstract class VipDevice
    {
        private static VipDevice iv_current = null;

        public static string DeviceType { get; set; } = string.Empty;

        public static VipDevice Current
        {
            get { return iv_current ?? (iv_current = new DeviceBabyU010()); }
        }

        public abstract VipDeviceStatus Read(out string card_id);

        public abstract VipDeviceStatus Write(string card_id);

        public abstract object Invoke(string method, params object[] args);

        public abstract void Beep(bool okay);

        protected void CheckHashValue()
        {
        }
    }
}
