using bookutility;

namespace WinphoneReader
{
    using System.Windows;

    public sealed class ShowWebFuncError
    {
        private static ShowWebFuncError instance = null;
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
                case WebFuncErrorCodes.ERROR_NET_TIMEOUT:
                case WebFuncErrorCodes.ERROR_NET_LOSE:
                case WebFuncErrorCodes.ERROR_HTTP_ERROR:
                    msg = "获取数据失败，请检查网络连接!";
                    break;

                case WebFuncErrorCodes.ERROR_STORE_FORBIDDEN:
                case WebFuncErrorCodes.ERROR_STORE_UNLOGIN:
                case WebFuncErrorCodes.ERROR_STORE_NEED_CHARGE_CHAPTER:
                    msg = "用户权限不够!";
                    break;

                case WebFuncErrorCodes.ERROR_BACKEND_ERROR:
                case WebFuncErrorCodes.ERROR_BACKEND_STREAM_ERROR:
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
