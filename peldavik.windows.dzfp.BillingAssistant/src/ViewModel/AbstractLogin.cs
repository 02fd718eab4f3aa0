/*
 * Picks and drives one of two login back ends for a server domain. GetLoginHelper posts a probe to
 * the domain joined with the unified back end's corp-selection path, and returns UnifyLogin when
 * the server answers below 300 and OldLogin when it answers 300 to 499. Both subclasses share
 * AppConfigHelper's singleton: every constructor writes the domain into RealDomainUrl, and later
 * login calls may overwrite it. Callers use the returned object for BeginLogin, then GetCorList
 * and SwitchCorp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLog;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.Rest;
using System.Net;


namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public abstract class AbstractLogin
    {
        public abstract string SelectCorpurl { get; }
        public abstract string GetCorpListUrl { get; }
        public abstract string SwithcCorpUrl { get;  }

        public abstract string TokenvalidateUrl { get;  }
        public abstract LoginResult BeginLogin(LoginMsg loginmsg);
        public abstract List<CorpInfo> GetCorList(string token);
        public abstract SwitchCorpResult SwitchCorp(string corpid);
        public abstract void Tokenvalidate(string logintoken);

        /// <summary>
        /// Set by each subclass constructor, not here; the base constructor only writes the global
        /// RealDomainUrl.
        /// </summary>
        protected string _domain;
        protected NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public AbstractLogin(string domain)
        {

            // Side effect on shared state: even the throwaway UnifyLogin built in GetLoginHelper
            // sets RealDomainUrl.
            AppConfigHelper.GetInstance().RealDomainUrl = domain;
        }

        public static AbstractLogin GetLoginHelper(string domain)
        {
            string url = Path.Combine(domain, new UnifyLogin(domain).SelectCorpurl).Replace("\\", "/");
            if (IsUrlExist(url))
            {
                return new UnifyLogin(domain);
            }
            else
            {
                return new OldLogin(domain);
            }
        }


        private static bool IsUrlExist(string url)
        {
            var status = 0;
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so a 3xx answer reaches CheckHttpStatuscode and counts
            // as the path not existing.
            request.AllowAutoRedirect = false;
            request.Method = "POST";
            try
            {
                var postData = "testst";
                var data = Encoding.UTF8.GetBytes(postData);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    status = (int)response.StatusCode;
                }
                return CheckHttpStatuscode(status);
            }
            catch (WebException e)
            {
                // HttpWebRequest reports 4xx and 5xx answers as a WebException that carries the
                // response; with no response (DNS or connection failure) the probe logs and
                // returns false.
                var response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    LogManager.GetCurrentClassLogger().Error(string.Format("checkurlex:{0},stacktrace:{1},inner:{2}", e.Message, e.StackTrace, e.InnerException));
                    return false;
                }
                using (response)
                {
                    return CheckHttpStatuscode((int)response.StatusCode);
                }
            }
            catch (Exception)
            {
                // Any other failure, including a LoginException thrown by CheckHttpStatuscode
                // inside the try, is replaced by a new LoginException.
                throw new LoginException("登录错误", "服务器发生了异常");
            }

        }
        /// <summary>
        /// Maps a status to a result: 200 gives true, 302 or 404 gives false, and 500 or above
        /// throws LoginException.
        /// </summary>
        private static bool CheckHttpStatuscode(int status)
        {
            if (status < 300)
            {
                return true;
            }
            else if (300 <= status && status < 500)
            {
                return false;
            }
            else
            {
                throw new LoginException("服务器错误", "服务器发生了异常");
            }

        }
         
    }
}
