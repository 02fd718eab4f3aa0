namespace peldavik.windows.dzfp.BillingAssistant.Exceptions
{
    /// <summary>
    /// 登录被平台拒绝或失败.
    /// </summary>
    public class LoginFailedException : LoginException
    {
        public LoginFailedException(string title, string msg) : base(title, msg)
        {
        }
    }
}
