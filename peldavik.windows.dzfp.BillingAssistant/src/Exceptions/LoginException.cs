using System;

namespace peldavik.windows.dzfp.BillingAssistant.Exceptions
{
    /// <summary>
    /// Why a login did not go through: a title and the message shown to the user (ExceptionMsg).
    /// </summary>
    public class LoginException : Exception
    {
        public LoginException(string title, string msg) : base(title + "：" + msg)
        {
            Title = title;
            ExceptionMsg = msg;
        }

        public string Title { get; }

        public string ExceptionMsg { get; }
    }
}
