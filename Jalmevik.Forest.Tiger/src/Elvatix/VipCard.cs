// Card text rules: a member or cashier number takes the fixed eight-digit field at the head of the card text.
namespace Elvatix
{
    public static class VipCard
    {
        public static string EncodeVipNumber(string as_number)
        {
            return as_number.PadLeft(8, '0');
        }
    }
}
