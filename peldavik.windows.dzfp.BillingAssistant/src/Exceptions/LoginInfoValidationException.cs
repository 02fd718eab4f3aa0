namespace peldavik.windows.dzfp.BillingAssistant.Exceptions
{
    /// <summary>
    /// 登录前的检查没有通过（账号、密码、税号、证书口令）.
    /// </summary>
    public class LoginInfoValidationException : LoginException
    {
        public LoginInfoValidationException(string title, string msg) : base(title, msg)
        {
        }
    }
}
