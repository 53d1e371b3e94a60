/*
 * Payment handler whose ExecFunction passes its input straight to DllExecuteWeiPay and returns
 * that string.
 */
using System.Security.Cryptography;
using Jalmevik.Forest;

namespace Jalmevik.OnlinePay
{    
    public class n_onlinepay_wzf : n_onlinepay
    {
        public override string ExecFunction(object ls_input)
        {
            return DllExecuteWeiPay(ls_input);
        }
    }
}
