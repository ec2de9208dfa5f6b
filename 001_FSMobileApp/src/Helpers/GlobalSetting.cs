using System;
using System.Collections.Generic;

namespace FSMobileApp.Helpers
{
    /// <summary>
    /// The server endpoints. Every address is formed from one setting, the environment variable
    /// FSMOBILE_API_URL (the API's base URL, for example http://127.0.0.1:5080/); no server is named
    /// in the code. UserService.GetAppMode picks the entry of URLDetails by the user-name suffix.
    /// </summary>
    public class GlobalSetting
    {
        private const string ApiUrlVariable = "FSMOBILE_API_URL";

        /// <summary>
        /// "" is the base URL itself; "@@", "@@@" and "###" are the environments qa/, uat/ and dev/
        /// under it; "#@#" is a format whose {0} takes the name written between the markers, so
        /// "tech#@#demo#@#" uses &lt;base&gt;demo/. The card tokenizer is
        /// &lt;environment&gt;cardconnect/tokenizer (the base URL's for "#@#"). All entries are empty
        /// strings when the variable is not set.
        /// </summary>
        public static readonly Dictionary<string, URLDetail> URLDetails = CreateURLDetails(Environment.GetEnvironmentVariable(ApiUrlVariable));

        public static GlobalSetting Instance { get; } = new GlobalSetting();

        private GlobalSetting()
        {
            BaseEndpoint = URLDetails[string.Empty].MobileAPIEndpoint;
            CardConnectURL = URLDetails[string.Empty].CardConnectEndpoint;
        }

        public string BaseEndpoint { get; set; }

        public string CardConnectURL { get; set; }

        /// <summary>
        /// The sign-in POST target of the environment in use: &lt;BaseEndpoint&gt;/login.
        /// </summary>
        public string AuthorizeEndpoint => UriHelper.CombineUri(BaseEndpoint, "login");

        private static Dictionary<string, URLDetail> CreateURLDetails(string baseUrl)
        {
            string root = string.IsNullOrWhiteSpace(baseUrl) ? null : baseUrl.Trim().TrimEnd('/') + "/";
            Func<string, URLDetail> environment = name => new URLDetail
            {
                MobileAPIEndpoint = root == null ? string.Empty : root + name,
                CardConnectEndpoint = root == null ? string.Empty : root + name + "cardconnect/tokenizer"
            };

            return new Dictionary<string, URLDetail>
            {
                [string.Empty] = environment(string.Empty),
                ["@@"] = environment("qa/"),
                ["@@@"] = environment("uat/"),
                ["###"] = environment("dev/"),
                ["#@#"] = new URLDetail
                {
                    MobileAPIEndpoint = root == null ? string.Empty : root.Replace("{", "{{").Replace("}", "}}") + "{0}/",
                    CardConnectEndpoint = environment(string.Empty).CardConnectEndpoint
                }
            };
        }
    }

    public class URLDetail
    {
        public string MobileAPIEndpoint { get; set; }

        public string CardConnectEndpoint { get; set; }
    }
}
