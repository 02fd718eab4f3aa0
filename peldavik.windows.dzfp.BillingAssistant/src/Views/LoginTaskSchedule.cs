using peldavik.windows.dzfp.Net.Rest;
using System;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// Runs a list of login attempts in the order they were appended and stops at the first one
    /// that returns a result.
    /// </summary>
    internal class LoginTaskSchedule
    {
        private List<Func<LoginResult>> loginProcessList = new List<Func<LoginResult>>();

        /// <summary>
        /// A null delegate is ignored rather than stored. The method returns this, so calls can be
        /// chained.
        /// </summary>
        public LoginTaskSchedule Append(Func<LoginResult> loginProcess)
        {
            if (loginProcess == null) return this;

            loginProcessList.Add(loginProcess);
            return this;
        }
        private System.Action<LoginResult> OnTokenFetched;
        /// <summary>
        /// Only one success callback is kept; a second call replaces the first.
        /// </summary>
        public LoginTaskSchedule Done(System.Action<LoginResult> onSuccess)
        {
            OnTokenFetched = onSuccess;
            return this;
        }

        private Action<Exception> onLoginError;

        public LoginTaskSchedule Error(Action<Exception> onError)
        {
            this.onLoginError = onError;
            return this;
        }

        /// <summary>
        /// A null result moves on to the next attempt. If every attempt returns null, no callback
        /// runs. An exception from an attempt ends the loop and goes to the error callback, or to
        /// the caller when none is set.
        /// </summary>
        public void Start()
        {
            foreach (var item in loginProcessList)
            {
                try
                {
                    var fetchToken = item();
                    if (fetchToken != null)
                    {
                        OnTokenFetched?.Invoke(fetchToken);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (onLoginError == null) throw;
                    onLoginError(ex);
                    break;
                }
            }
        }
    }
}
