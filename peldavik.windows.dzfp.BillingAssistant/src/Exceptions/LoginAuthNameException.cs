namespace peldavik.windows.dzfp.BillingAssistant.Exceptions
{
    /// <summary>
    /// 登录需要先完成实名认证.
    /// </summary>
    public class LoginAuthNameException : LoginException
    {
        public LoginAuthNameException(string title, string msg) : base(title, msg)
        {
        }
    }
}
