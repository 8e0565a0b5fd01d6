/*
 * Wraps the Easy Access web service over HTTP. Three methods trade a username and password, a
 * client session id or an id token for a bearer access token. The rest use such a token to read
 * storage information, manage project presentations, make thumbnails, and read a timeline, VPS
 * projects, a project, the current user and project access. Each call builds a fresh HttpClient
 * through EasyAccessHttpClient, whose base address CurrentUrl picks anew every time. Failures
 * surface as EasyAccessAPIException, except that GetPresentation returns null on 404 and
 * DeletePresentation reports its outcome as a bool.
 */
namespace AldaBex.EasyAccess
{
    using EasyAccess_DAL.Models;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Net.Http;
    using System.Threading.Tasks;
    using AldaBex.EasyAccess.Models;
    using AldaBex.VPS;
    using AldaBex.VPS.Models.Common;
    using AldaBex.Helpers;
    using AldaBex.VPS.Models.CyvovoID;
    using AldaBex.VPS.Models.EasyAccess;
    using AldaBex.QuadriDCM.Models;

    public class EasyAccessAPIProxy
    {
        /// <summary>
        /// Last fallback for the base address, used only when both the QuadriForBrowserUrl app
        /// setting and EasyAccessAPIProxyUrl are blank.
        /// </summary>
        public const string QUADRIFORBROWSER_PROD = @"https://browser.service.example";

        /// <summary>
        /// The URL is only stored here, not parsed. A malformed value therefore surfaces as a
        /// UriFormatException on the first request, and only if the app setting is blank at that
        /// moment.
        /// </summary>
        public EasyAccessAPIProxy(string easyAccessAPIProxyUrl)
        {
            EasyAccessAPIProxyUrl = easyAccessAPIProxyUrl;
        }

        /// <summary>
        /// Runs on every request, so a changed setting or property takes effect on the next call.
        /// The order is: a non-blank QuadriForBrowserUrl app setting, then a non-blank
        /// EasyAccessAPIProxyUrl, then QUADRIFORBROWSER_PROD. Null, empty and whitespace-only all
        /// count as blank.
        /// </summary>
        public Uri CurrentUrl()
        {
            string configUrl = ConfigurationManager.AppSettings["QuadriForBrowserUrl"];

            // The setting wins even over a non-blank constructor URL. A value that is not an
            // absolute URI makes new Uri throw, so every request fails while it is set.
            if (!string.IsNullOrWhiteSpace(configUrl)) return (new Uri(configUrl));
            if (!string.IsNullOrWhiteSpace(EasyAccessAPIProxyUrl)) return new Uri(EasyAccessAPIProxyUrl);
            return new Uri(QUADRIFORBROWSER_PROD);
        }

        /// <summary>
        /// Fallback base address, read on each request. Assigning it later redirects subsequent
        /// calls made through this same instance.
        /// </summary>
        public string EasyAccessAPIProxyUrl { get; set; }

        /// <summary>
        /// Password grant: posts grant_type, username and password as a form-encoded body to /token
        /// and returns the access_token field of the JSON reply. No Authorization header is sent,
        /// because EasyAccessHttpClient gets its empty default token.
        /// </summary>
        public async Task<string> RequestAccessToken(string username, string password)
        {
            using (HttpClient httpClient = EasyAccessHttpClient())
            {
                // The leading slash makes /token replace the whole path of the base address. A
                // base whose path is /app/ therefore posts to /token, not /app/token, unlike the
                // relative routes used further down.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress, "/token")))
                {
                    Dictionary<string, string> formdata = new Dictionary<string, string>
                    {
                        { "grant_type",     "password"  },
                        { "username",       username    },
                        { "password",       password    }
                    };

                    // FormUrlEncodedContent encodes each key and value, so characters such as & or
                    // = in the password do not split the form.
                    request.Content = new FormUrlEncodedContent(formdata);
                    // ConfigureAwait(false) lets the rest of the method resume off the caller's
                    // synchronization context. The token-using methods further down await without
                    // it and resume on the captured context.
                    HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                    // Any non-success status, including rejected credentials, throws before the
                    // body is read, so the service's error text is dropped.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new EasyAccessAPIException("No OK resonse from the Presentations API");
                    }

                    try
                    {
                        // A reply without an access_token field returns null rather than failing.
                        // A body that is not a JSON object, or one with a content type no
                        // formatter reads, throws and is wrapped below.
                        JObject obj = await response.Content.ReadAsAsync<JObject>().ConfigureAwait(false);
                        return (string)obj["access_token"];
                    }
                    catch (Exception ex)
                    {
                        throw new EasyAccessAPIException("Error parsing response", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The client session id is escaped for the query string, so characters such as '&amp;',
        /// '+' or '#' in it reach the service as they are.
        /// </summary>
        public async Task<string> RequestAccessTokenFromClientSessionId(string clientSessionId)
        {
            using (HttpClient httpClient = EasyAccessHttpClient())
            {
                // Only the grant type travels in the form body; the session id goes in the query
                // string of the same root-relative /token path.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress, "/token?clientSessionId=" + Uri.EscapeDataString(clientSessionId))))
                {
                    Dictionary<string, string> formdata = new Dictionary<string, string>
                    {
                        { "grant_type",     "password"  }
                    };

                    request.Content = new FormUrlEncodedContent(formdata);
                    HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new EasyAccessAPIException("No OK resonse from the Presentations API");
                    }

                    try
                    {
                        JObject obj = await response.Content.ReadAsAsync<JObject>().ConfigureAwait(false);
                        return (string)obj["access_token"];
                    }
                    catch (Exception ex)
                    {
                        throw new EasyAccessAPIException("Error parsing response", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The id token is escaped for the query; the grant type is still "password" even though no
        /// credentials are sent.
        /// </summary>
        public async Task<string> RequestAccessTokenFromIdToken(string idToken)
        {
            using (HttpClient httpClient = EasyAccessHttpClient())
            {
                // Same exchange as the session-id variant with the idToken query parameter
                // instead. Its status error names Easy Access rather than the Presentations API.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress, "/token?idToken=" + Uri.EscapeDataString(idToken))))
                {
                    Dictionary<string, string> formdata = new Dictionary<string, string>
                    {
                        { "grant_type",     "password"  }
                    };

                    request.Content = new FormUrlEncodedContent(formdata);
                    HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new EasyAccessAPIException("No OK resonse from Easy Access");
                    }

                    try
                    {
                        JObject obj = await response.Content.ReadAsAsync<JObject>().ConfigureAwait(false);
                        return (string)obj["access_token"];
                    }
                    catch (Exception ex)
                    {
                        throw new EasyAccessAPIException("Error parsing response", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reads api/presentations/storageinformation with the bearer token. Any StorageInformation
        /// property the JSON lacks is left null.
        /// </summary>
        public async Task<StorageInformation> GetStorageInformation(string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                // Clearing first leaves JSON as the only accepted type, matching the formatter
                // ReadAsAsync uses below. The same pair recurs in every token-using method except
                // MakeThumbnail.
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                // The relative route resolves against the base path. With a base path of /app/ it
                // becomes /app/api/...; without the trailing slash the last segment is replaced,
                // giving /api/....
                HttpResponseMessage response = await httpClient.GetAsync("api/presentations/storageinformation");

                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                    
                    return (await response.Content.ReadAsAsync<StorageInformation>());
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }
        
        /// <summary>
        /// Same request shape as GetStorageInformation, on the trimbimstorageinformation route and
        /// with the same model type.
        /// </summary>
        public async Task<StorageInformation> GetTrimbimStorageInformation(string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync("api/presentations/trimbimstorageinformation");

                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {
                    return (await response.Content.ReadAsAsync<StorageInformation>());
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// projectID is concatenated unescaped into the path, so it must already be a valid path
        /// segment. The trailing slash after presentations is sent as written.
        /// </summary>
        public async Task<IEnumerable<Presentation>> GetPresentations(string projectID, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync("api/projects/" + projectID + "/presentations/");

                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                    
                    return (await response.Content.ReadAsAsync<IEnumerable<Presentation>>());
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }       

        /// <summary>
        /// The one read where a missing resource is not an error: 404 returns null, so callers must
        /// check for null before use.
        /// </summary>
        public async Task<Presentation> GetPresentation(string projectID, string presentationID, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync("api/projects/" + projectID + "/presentations/" + presentationID);
                                
                // Tested before IsSuccessStatusCode, because a 404 would otherwise fall into the
                // throwing branch below.
                if(response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }
                
                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                    
                    return (await response.Content.ReadAsAsync<Presentation>());
                }
                catch (Exception)
                {
                    throw new EasyAccessAPIException("Error parsing response");
                }
            }
        }

        /// <summary>
        /// Posts the presentation as JSON to the project's collection. It returns the presentation
        /// the service sends back, not the object that was passed in.
        /// </summary>
        public async Task<Presentation> PostPresentation(string projectID, Presentation presentation, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.PostAsJsonAsync<Presentation>("api/projects/" + projectID + "/presentations", presentation);

                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                       
                    return (await response.Content.ReadAsAsync<Presentation>());
                }
                catch (Exception)
                {
                    throw new EasyAccessAPIException("Error parsing response");
                }
            }
        }

        /// <summary>
        /// presentation.Id is read to build the URL, so a null presentation throws
        /// NullReferenceException before any request goes out. The body is the whole object
        /// serialised as JSON.
        /// </summary>
        public async Task<Presentation> PutPresentation(string projectID, Presentation presentation, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.PutAsJsonAsync<Presentation>("api/projects/" + projectID + "/presentations/" + presentation.Id, presentation);

                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                    
                    return (await response.Content.ReadAsAsync<Presentation>());
                }
                catch (Exception)
                {
                    throw new EasyAccessAPIException("Error parsing response");
                }
            }
        }

        /// <summary>
        /// Only presentation.Id is used. Success means 204 No Content alone: 200 OK or any error
        /// status returns false without throwing, while a transport failure from DeleteAsync still
        /// propagates.
        /// </summary>
        public async Task<bool> DeletePresentation(string projectID, Presentation presentation, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.DeleteAsync("api/projects/" + projectID + "/presentations/" + presentation.Id);                

                return (response.StatusCode == System.Net.HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// Sends the bytes as a multipart field "image" labelled as JPEG whatever their real
        /// format. A non-success status throws, so an error body is never taken for the URL.
        /// </summary>
        public async Task<string> MakeThumbnail(byte[] image, string token)
        {
            using (HttpClient client = EasyAccessHttpClient(token))
            {
                MultipartFormDataContent form = new MultipartFormDataContent();
                ByteArrayContent content = new ByteArrayContent(image);
                content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("image/jpeg");
                form.Add(content, @"image", "image.jpg");                

                // The bearer header comes from EasyAccessHttpClient, but the Accept header keeps
                // the client default, unlike the JSON methods.
                HttpResponseMessage response = await client.PostAsync("api/images/thumbnail", form);
                if (!response.IsSuccessStatusCode)
                {
                    throw new EasyAccessAPIException("No OK response from the Presentations API");
                }

                try
                {                    
                    // The body goes through the standard media-type formatters, so the service
                    // must send a JSON or XML string. A plain-text reply has no matching formatter
                    // and is wrapped as a parse error.
                    return (await response.Content.ReadAsAsync<string>()); 
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }           
        }

        /// <summary>
        /// Dates are sent in the invariant sortable form (yyyy-MM-ddTHH:mm:ss), whatever the current
        /// culture, and a null date sends an empty value.
        /// </summary>
        public async Task<IEnumerable<QuadriDCMTransaction>> GetProjectTimeline(string projectID, DateTime? startDate, DateTime? endDate, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                // Unlike the presentation routes, this one has no api/ prefix, so it resolves
                // directly under the base path. projectID is inserted unescaped.
                HttpResponseMessage response = await httpClient.GetAsync(@"projects/" + projectID + @"/timeline?startDate=" + startDate?.ToString("s", CultureInfo.InvariantCulture) + @"&endDate=" + endDate?.ToString("s", CultureInfo.InvariantCulture));

                // From here on, error messages carry the status name and the raw body. A 403, for
                // example, gives "Forbidden Response from the Easy Access API: " followed by the
                // body text, while the presentation methods report only a fixed message.
                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new EasyAccessAPIException(string.Format("{0} Response from the Easy Access API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<IEnumerable<QuadriDCMTransaction>>();
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// productItemId is appended to the query unescaped, so it must already be query-safe.
        /// </summary>
        public async Task<List<VPSProject>> GetVpsProjects(string productItemId, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"vpsprojects?productItemId=" + productItemId);

                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new EasyAccessAPIException(string.Format("{0} Response from the Easy Access API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<List<VPSProject>>();
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }
        /// <summary>
        /// Reads projects/{projectId}. Unlike GetPresentation, a 404 here throws, with the status
        /// and body in the message.
        /// </summary>
        public async Task<EasyAccessProject> GetProject(string projectId, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"projects/" + projectId);

                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new EasyAccessAPIException(string.Format("{0} Response from the Easy Access API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<EasyAccessProject>();
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Sends only the bearer header; the service decides from that token which user the reply
        /// describes.
        /// </summary>
        public async Task<VPSUserDTO> GetCurrentUser(string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"user");

                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new EasyAccessAPIException(string.Format("{0} Response from the Easy Access API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<VPSUserDTO>();
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// The answer is the boolean in the response body. false is returned only when the service
        /// answers with success, since any non-success status, such as a refusal, throws instead.
        /// </summary>
        public async Task<bool> HasAccessToProject(long projectId, string token)
        {
            using (HttpClient httpClient = EasyAccessHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(@"application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"user/project/" + projectId.ToString() + "/access");

                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new EasyAccessAPIException(string.Format("{0} Response from the Easy Access API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<bool>();
                }
                catch (Exception ex)
                {
                    throw new EasyAccessAPIException("Error parsing response", ex);
                }
            }
        }


        /// <summary>
        /// Builds a new client for every request, which each caller owns and disposes through its
        /// using block. The empty default token makes the token-request methods send no
        /// Authorization header.
        /// </summary>
        private HttpClient EasyAccessHttpClient(string token = "")
        {
            HttpClient httpClient = new HttpClient() { BaseAddress = CurrentUrl() };
            // A whitespace-only token is treated as no token, so no Bearer header with an empty
            // credential is sent.
            if (!string.IsNullOrWhiteSpace(token)) httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(@"Bearer", token);

            //Controll the UserAgent on the Http Requests to distinguish requests coming from us and from end users.
            httpClient.DefaultRequestHeaders.UserAgent.Clear();
            // Clearing first removes any default agent, so only the value from
            // UserAgent.GetUserAgent() is sent.
            httpClient.DefaultRequestHeaders.UserAgent.Add(UserAgent.GetUserAgent());

            return httpClient;
        }
    }
}
