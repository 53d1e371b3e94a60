// Stands in for the iFlytek speech engine wrapper (TTSDll): the engine is not on this machine, so login and every session call answer with an error.
using System;

namespace TTS
{
    public enum Errors { MSP_SUCCESS = 0, MSP_ERROR_FAIL = -1 }

    public enum SynthStatus { TTS_FLAG_STILL_HAVE_DATA = 1, TTS_FLAG_DATA_END = 2 }

    public static class TTSDll
    {
        public static int MSPLogin(string usr, string pwd, string parameters) => (int)Errors.MSP_ERROR_FAIL;

        public static int MSPLogout() => (int)Errors.MSP_ERROR_FAIL;

        public static IntPtr QTTSSessionBegin(string parameters, ref int errorCode)
        {
            errorCode = (int)Errors.MSP_ERROR_FAIL;
            return IntPtr.Zero;
        }

        public static int QTTSTextPut(string sessionID, string textString, uint textLen, string parameters) => (int)Errors.MSP_ERROR_FAIL;

        public static IntPtr QTTSAudioGet(string sessionID, ref uint audioLen, ref SynthStatus synthStatus, ref int errorCode)
        {
            audioLen = 0;
            synthStatus = SynthStatus.TTS_FLAG_DATA_END;
            errorCode = (int)Errors.MSP_ERROR_FAIL;
            return IntPtr.Zero;
        }

        public static int QTTSSessionEnd(string sessionID, string hints) => (int)Errors.MSP_ERROR_FAIL;
    }
}
