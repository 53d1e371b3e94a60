/*
 * Payment handler whose ExecFunction passes its input straight to DllExecuteAlipay and returns
 * that string.
 */
using System.Security.Cryptography;
using Jalmevik.Forest;

namespace Jalmevik.OnlinePay
{
    public class n_onlinepay_zfb : n_onlinepay
    {
        public override string ExecFunction(object ls_input)
        {
            return DllExecuteAlipay(ls_input);

        }
    }
}
