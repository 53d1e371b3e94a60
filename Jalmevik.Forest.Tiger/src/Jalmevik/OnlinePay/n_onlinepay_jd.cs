/*
 * Sets up this channel by writing the static credential and device settings of n_onlinepay_dlb, so
 * each construction overwrites them for every instance of that class.
 */
using Jalmevik.Forest;

namespace Jalmevik.OnlinePay
{
    public class n_onlinepay_jd : n_onlinepay_dlb
    {
        internal static string __AccessKey = "YOUR_ACCESS_KEY";
        internal static string __SecretKey = "YOUR_SECRET_KEY";
        public static string __agentNum = string.Empty;
        internal static string __CustomerNum { get; set; }
        internal static string __ShopNum { get; set; }
        internal static string __MachineNum { get; set; }
        public static string __Subject { get; set; }

        public n_onlinepay_jd()
        {
            InterFaceType = "京东";
            // An empty __agentNum selects the default agent number, and the agent number then
            // picks the access and secret key pair. The first and last branches prefer __AccessKey
            // and __SecretKey when they are non-empty.
            n_onlinepay_dlb.agentNum = __agentNum != string.Empty ? __agentNum : "YOUR_AGENT_NUM";
            if (n_onlinepay_dlb.agentNum == "YOUR_AGENT_NUM")
            {
                n_onlinepay_dlb.AccessKey = __AccessKey != string.Empty ? __AccessKey : "YOUR_ACCESS_KEY";
                n_onlinepay_dlb.SecretKey = __SecretKey != string.Empty ? __SecretKey : "YOUR_SECRET_KEY";
            }
            else if (n_onlinepay_dlb.agentNum == "YOUR_AGENT_NUM_2")
            {
                n_onlinepay_dlb.AccessKey = "YOUR_ACCESS_KEY_2";
                n_onlinepay_dlb.SecretKey = "YOUR_SECRET_KEY_2";
            }
            else if (n_onlinepay_dlb.agentNum == "YOUR_AGENT_NUM_3")
            {
                n_onlinepay_dlb.AccessKey = "YOUR_ACCESS_KEY_3";
                n_onlinepay_dlb.SecretKey = "YOUR_SECRET_KEY_3";
            }
            else
            {
                n_onlinepay_dlb.AccessKey = __AccessKey != string.Empty ? __AccessKey : "YOUR_ACCESS_KEY";
                n_onlinepay_dlb.SecretKey = __SecretKey != string.Empty ? __SecretKey : "YOUR_SECRET_KEY";
            }
            // These are copied as they are, null included.
            n_onlinepay_dlb.CustomerNum = __CustomerNum;
            n_onlinepay_dlb.MachineNum = __MachineNum;
            n_onlinepay_dlb.ShopNum = __ShopNum;
        }
    }
}
