/*
 * Login back end for servers that answer the unified corp-selection path, which GetLoginHelper
 * probes. Its four endpoint paths are fixed strings relative to the domain. After login or a corp
 * switch it copies the server-chosen domain, verify URL and derived socket address into
 * AppConfigHelper's shared singleton, so later calls go to the right server. With several corps,
 * BeginLogin leaves those settings alone and SwitchCorp sets them once a corp is chosen.
 */
using System.Collections.Generic;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.Rest;


namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class UnifyLogin : AbstractLogin
    {
        public override string SelectCorpurl
        {
            // Relative path; GetLoginHelper joins it to the domain to probe for this back end.
            get { return "cas/v1/mobile/user/mobilelogin/v2/with-corps"; }
        }

        public override string GetCorpListUrl
        {
            get { return "cas/v1/mobile/user/mobilelogin/v2/corp-list"; }
        }

        public override string SwithcCorpUrl
        {
            get { return "cas/v1/mobile/user/mobilelogin/v2/switch-corp"; }
        }

        public override string TokenvalidateUrl
        {
            get { return "cas/v1/mobile/user/mobilelogin/v2/token-validate"; }
        }

        public UnifyLogin(string domain):base(domain)
        {
            _domain = domain;
        }

        public override LoginResult BeginLogin(LoginMsg loginmsg)
        {
            var loginresult = LoginViewModel.BeginLogin(loginmsg);
            // A single-corp login already names its server, so the shared settings are filled now;
            // with several corps the user must pick one and SwitchCorp fills them.
            if (!loginresult.BMultiCorps)
            {
                AppConfigHelper.GetInstance().RealDomainUrl = loginresult.DomainUrl;
                AppConfigHelper.GetInstance().VerfyUrl = loginresult.VerifyUrl;

                // The socket address is derived from the same domain so both channels target one
                // server.
                AppConfigHelper.GetInstance().SocketAddress = AppConfigHelper.GetServerAddr(loginresult.DomainUrl);
            }
            return loginresult;
        }

        public override List<CorpInfo> GetCorList(string token)
        {
            return LoginViewModel.GetCorList(token);
        }

        public override SwitchCorpResult SwitchCorp(string corpid)
        {  //设置服务器地址和token
            var switchresult = LoginViewModel.SwitchCorp(corpid);
            var domain = switchresult.DomainUrl;
            string token = switchresult.Token;
            // The token is stored once the domain is checked too, so a missing domain leaves the
            // old token with the old domain.
            if (string.IsNullOrEmpty(token))
            {
                // A missing token throws LoginFailedException before any shared setting changes,
                // so the previous session stays intact.
                throw new LoginFailedException("服务器错误", "服务器返回token名错误");
            }
            if (string.IsNullOrEmpty(domain))
            {
                throw new LoginFailedException("服务器错误", "服务器返回域名错误");
            }
            AppConfigHelper.GetInstance().Token = token;
            AppConfigHelper.GetInstance().RealDomainUrl = domain;
            // VerifyUrl is stored without a check, so an empty value from the server is written as
            // is.
            AppConfigHelper.GetInstance().VerfyUrl = switchresult.VerifyUrl;
            AppConfigHelper.GetInstance().SocketAddress = AppConfigHelper.GetServerAddr(domain);
            return switchresult;
        }

        public override void Tokenvalidate(string logintoken)
        {
            // Unlike OldLogin, this asks LoginViewModel to validate the token.
            LoginViewModel.Tokenvalidate(logintoken);
        }
    }
}
