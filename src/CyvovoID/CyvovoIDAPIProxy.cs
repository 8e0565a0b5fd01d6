/*
 * Gets an access token from the Cyvovo ID service by posting a password-grant form to its /token
 * endpoint and reading access_token from the JSON reply. RequestAccessToken gets a new HttpClient
 * from CyvovoIDHttpClient on each call and disposes it when the call ends. That client's base
 * address comes from CurrentUrl, so a changed CyvovoIDAPIProxyUrl applies from the next call on. A
 * non-success status throws CyvovoIDAPIException, and a body that cannot be parsed throws
 * EasyAccessAPIException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AldaBex.EasyAccess;
using AldaBex.Helpers;


namespace AldaBex.CyvovoID
{
    /// <summary>
    /// Only for talking to the Cyvovo ID API. Just for the call for getting a new access token.
    /// </summary>
    public class CyvovoIDAPIProxy
    {
        /// <summary>
        /// Fallback base address, used only when the app setting and CyvovoIDAPIProxyUrl are both
        /// blank.
        /// </summary>
        public const string PRODUCTSERVICES_PROD = "https://np.brimeto.com";

        public CyvovoIDAPIProxy(string cyvovoIDAPIProxyUrl)
        {
            CyvovoIDAPIProxyUrl = cyvovoIDAPIProxyUrl;
        }

        /// <summary>
        /// Checks three sources in a fixed order: the ProductServicesUrl app setting, then
        /// CyvovoIDAPIProxyUrl, then PRODUCTSERVICES_PROD. Null, empty or whitespace counts as
        /// unset. A non-blank value that is not an absolute URI makes the Uri constructor throw; it
        /// does not fall through to the next source.
        /// </summary>
        public Uri CurrentUrl()
        {
            string appSettingProductServicesUrl = ConfigurationManager.AppSettings["ProductServicesUrl"];
            if (!string.IsNullOrWhiteSpace(appSettingProductServicesUrl))
            {
                return new Uri(appSettingProductServicesUrl);
            }
            else if (!string.IsNullOrWhiteSpace(CyvovoIDAPIProxyUrl))
            {
                return new Uri(CyvovoIDAPIProxyUrl);
            }
            else
            {
                return new Uri(PRODUCTSERVICES_PROD);
            }
        }

        public string CyvovoIDAPIProxyUrl { get; set; }

        public async Task<string> RequestAccessToken(string username, string password, string clientSessionId = "", string idToken = "")
        {
            using (HttpClient httpClient = CyvovoIDHttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress, "/token")))
                {
                    // With no options the request goes to "/token?". With only clientSessionId it
                    // ends in a trailing "&". Values are escaped for the query.
                    string endPoint = "/token?";
                    if (!string.IsNullOrEmpty(clientSessionId))
                    {
                        endPoint += "clientSessionId=" + Uri.EscapeDataString(clientSessionId) + "&";
                    }
                    if (!string.IsNullOrEmpty(idToken))
                    {
                        endPoint += "idToken=" + Uri.EscapeDataString(idToken);
                    }
                    // The leading slash in endPoint replaces any path on the base address, so the
                    // request goes to /token at the host root. This overwrites the URI given when
                    // the request was created.
                    request.RequestUri = new Uri(httpClient.BaseAddress, endPoint);

                    request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "grant_type", "password" },
                        { "username", username },
                        { "password", password }
                    });

                    HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)                        
                    {
                        throw new CyvovoIDAPIException("No OK resonse from the Cyvovo ID API");
                    }

                    // Parse failures are wrapped in EasyAccessAPIException, not
                    // CyvovoIDAPIException.
                    try
                    {
                        JObject responseJObject = await response.Content.ReadAsAsync<JObject>().ConfigureAwait(false);
                        // If the reply has no access_token, the cast gives null rather than
                        // throwing, and null is returned.
                        return (string)responseJObject["access_token"];
                    }
                    catch (Exception ex)
                    {
                        throw new EasyAccessAPIException("Error parsing response", ex);
                    }
                }
            }
        }

        /// <summary>
        /// With the default empty token no Authorization header is set, which is how
        /// RequestAccessToken calls it.
        /// </summary>
        private HttpClient CyvovoIDHttpClient(string token = "")
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = CurrentUrl()
            };
            if (!string.IsNullOrWhiteSpace(token))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            // Clearing first leaves exactly one User-Agent entry, the one from
            // UserAgent.GetUserAgent.
            client.DefaultRequestHeaders.UserAgent.Clear();
            client.DefaultRequestHeaders.UserAgent.Add(UserAgent.GetUserAgent());
            return client;
        }
    }
}
