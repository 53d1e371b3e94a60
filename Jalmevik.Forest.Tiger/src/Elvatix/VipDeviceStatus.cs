// Result of a card reader call: 0 is success under each of its names; 1 to 7 are the reader's VipCode values.
namespace Elvatix
{
    public enum VipDeviceStatus
    {
        OKAY = 0,
        Ok = OKAY,
        OpenSucceed = OKAY,
        agent = OKAY,
        OpenFailed = 1,
        KEY_DISMATCH = 5,
        ReadFailed = 6,
        SCHEMA_UNKNOWN = 8,
        none = -1,
    }
}
