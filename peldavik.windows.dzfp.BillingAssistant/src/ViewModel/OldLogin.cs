/*
 * Login back end used when the unified path probe fails. Its three URLs come from configured
 * NetAddr entries, and login, corp list and corp switch are passed straight to LoginViewModel's
 * static methods. Token validation does nothing here and its URL is empty.
 */
using System.Collections.Generic;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.Rest;


namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class OldLogin : AbstractLogin
    {
        public OldLogin(string domain):base(domain)
        {
            // Kept so BeginLogin can restore the probed domain after the login call.
            _domain = domain;

        }
        public override string SelectCorpurl
        {
            // Indexing NetAddr assumes the "selectCorp" key is configured; the other URL getters
            // rely on their keys in the same way.
            get { return AppConfigHelper.GetInstance().NetAddr["selectCorp"].Url; }
        }

        public override string GetCorpListUrl
        {
            get { return AppConfigHelper.GetInstance().NetAddr["getCorpList"].Url; }
        }

        public override string SwithcCorpUrl
        {
            get { return AppConfigHelper.GetInstance().NetAddr["swithcCorp"].Url; }
        }
        public override LoginResult BeginLogin(LoginMsg loginmsg)
        {
            var loginresult = LoginViewModel.BeginLogin(loginmsg);
            // Reset after login so the probed domain is the active one, whatever
            // LoginViewModel.BeginLogin set in the meantime.
            AppConfigHelper.GetInstance().RealDomainUrl = _domain;         
            return loginresult;
        }
        public override List<CorpInfo> GetCorList(string token)
        {
            return LoginViewModel.GetCorList(token);
        }

        public override SwitchCorpResult SwitchCorp(string corpid)
        {
            return LoginViewModel.SwitchCorp(corpid);
        }

        /// <summary>
        /// No-op: this back end has no token check, matching the empty TokenvalidateUrl.
        /// </summary>
        public override void Tokenvalidate(string logintoken)
        {
           
        }

        public override string TokenvalidateUrl
        {
            get { return string.Empty; }
        }
    }
}
