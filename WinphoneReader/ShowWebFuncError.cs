/*
 * Singleton that turns web error codes from the UpdateQueue and DataCache singletons into message
 * boxes. The constructor subscribes to both sources, so each instance shows every error it
 * receives.
 */
using bookutility;

namespace WinphoneReader
{
    using System.Windows;

    public sealed class ShowWebFuncError
    {
        private static ShowWebFuncError instance = null;
        /// <summary>
        /// Creates the instance on the first call. The constructor is public, so any extra instance
        /// adds another pair of subscriptions and repeats each message.
        /// </summary>
        public static ShowWebFuncError getInstance()
        {
            if (null == ShowWebFuncError.instance) ShowWebFuncError.instance = new ShowWebFuncError();
            return ShowWebFuncError.instance;
        }

        public ShowWebFuncError()
        {
            UpdateQueue.getInstance().EventWebFuncError += this.OnEventWebFuncError;
            DataCache.getInstance().EventWebFuncError += this.OnEventWebFuncError;
        }

        public void OnEventWebFuncError(WebFuncErrorCodes errcode)
        {
            string msg;
            switch (errcode)
            {
                // Network failures and unrecognised responses share one message, and codes not
                // listed get a generic one.
                case WebFuncErrorCodes.WFEC_NET_EXCEPTION:
                case WebFuncErrorCodes.WFEC_UNKNOW_WEB_RESPONSE_ERROR:
                    msg = "获取数据失败，请检查网络连接!";
                    break;

                case WebFuncErrorCodes.WFEC_PERMISSION_DENIED:
                    msg = "用户权限不够!";
                    break;

                case WebFuncErrorCodes.WFEC_BAD_RESULT:
                case WebFuncErrorCodes.WFEC_BAD_SIG_RESULT:
                    msg = "获取数据失败，请稍后重试!";
                    break;

                default:
                    msg = "获取数据失败!";
                    break;
            }
            MessageBox.Show(msg);
        }
    }
}
