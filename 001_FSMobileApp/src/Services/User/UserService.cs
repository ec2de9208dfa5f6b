/*
 * Signs a user in against the authorize endpoint, and beforehand picks the server environment from
 * marker suffixes on the typed user name. GetAppMode writes the chosen mobile API and card
 * endpoints into the shared GlobalSetting instance. Later services read that instance when they
 * build request URIs, so GetAppMode has to run before any call that depends on BaseEndpoint. It
 * also stores the name as typed in UserNameSuffix and leaves the marker-free name in UserName for
 * the login request.
 */
using FSMobileApp.Services.RequestProvider;
using EvleLio.Entity.FS;
using System;
using System.Threading.Tasks;
using FSMobileApp.Models.Base;
using FSMobileApp.Helpers;

namespace FSMobileApp.Services.User
{
    using User = EvleLio.Entity.FS.User;

    public class UserService : IUserService
    {
        private readonly IRequestProvider _requestProvider;

        public UserService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }
        public async Task<User> AuthorizeUser(User user)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.AuthorizeEndpoint);
            // Empty strings are passed for the token arguments. The result is null when there is
            // no response or the body is not a User.
            var response = await _requestProvider.PostAsync<User>(uri, user, "", "", true);
            return response?.Body as User;
        }

        /// <summary>
        /// Mutates and returns the same instance, and UserName must not be null. The checks go by
        /// trailing marker. A name with no marker uses the entry keyed by the empty string and
        /// keeps UserName as typed.
        /// </summary>
        public User GetAppMode(User user)
        {
            // "@@@" also ends with "@@", so the three-character marker is tested first inside this
            // branch. "tech@@@" picks the "@@@" entry and "tech@@" the "@@" entry, and both leave
            // "tech".
            if (user.UserName.EndsWith("@@", System.StringComparison.Ordinal))
            {
                if (user.UserName.EndsWith("@@@", StringComparison.Ordinal))
                {
                    // The full typed name is saved before the marker is stripped. Replace drops
                    // every occurrence of the marker, not only the trailing one.
                    user.UserNameSuffix = user.UserName;
                    GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails["@@@"].MobileAPIEndpoint;
                    GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails["@@@"].CardConnectEndpoint;
                    user.UserName = user.UserName.Replace("@@@", string.Empty);
                }
                else
                {
                    user.UserNameSuffix = user.UserName;
                    GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails["@@"].MobileAPIEndpoint;
                    GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails["@@"].CardConnectEndpoint;
                    user.UserName = user.UserName.Replace("@@", string.Empty);
                }
            }
            else if (user.UserName.EndsWith("@@@", StringComparison.Ordinal))
            {
                user.UserNameSuffix = user.UserName;
                GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails["@@@"].MobileAPIEndpoint;
                GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails["@@@"].CardConnectEndpoint;
                user.UserName = user.UserName.Replace("@@@", string.Empty);
            }
            else if (user.UserName.EndsWith("###", StringComparison.Ordinal))
            {
                user.UserNameSuffix = user.UserName;
                GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails["###"].MobileAPIEndpoint;
                GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails["###"].CardConnectEndpoint;
                user.UserName = user.UserName.Replace("###", string.Empty);
            }
            else if (user.UserName.EndsWith("@@", StringComparison.Ordinal))
            {
                user.UserNameSuffix = user.UserName;
                GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails["@@"].MobileAPIEndpoint;
                GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails["@@"].CardConnectEndpoint;
                user.UserName = user.UserName.Replace("@@", string.Empty);
            }
            else if (user.UserName.EndsWith("#@#", StringComparison.Ordinal))
            {
                // For "tech#@#env#@#" the split gives ["tech", "env"], and "env" fills {0} in the
                // endpoint template; the user name sent is "tech". With nothing between the
                // markers the endpoints and the name stay unchanged.
                user.UserNameSuffix = user.UserName;
                string[] arrStrings = user.UserName.Split(new string[] { "#@#" }, StringSplitOptions.RemoveEmptyEntries);
                if(arrStrings.Length > 1)
                {
                    GlobalSetting.Instance.BaseEndpoint = string.Format(GlobalSetting.URLDetails["#@#"].MobileAPIEndpoint, arrStrings[1]);
                    GlobalSetting.Instance.CardConnectURL =GlobalSetting.URLDetails["#@#"].CardConnectEndpoint;
                    // Parts after the second are ignored: "a#@#b#@#c#@#" uses "b" for the endpoint
                    // and sends "a".
                    user.UserName = arrStrings[0];
                }
            }
            else
            {
                GlobalSetting.Instance.BaseEndpoint = GlobalSetting.URLDetails[string.Empty].MobileAPIEndpoint;
                GlobalSetting.Instance.CardConnectURL = GlobalSetting.URLDetails[string.Empty].CardConnectEndpoint;
                user.UserNameSuffix = user.UserName;
            }

            return user;
        }
    }
}
