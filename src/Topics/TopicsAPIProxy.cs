/*
 * Wraps the topics service REST API and its SignalR hub. The Dev flag picks the local or the
 * production address, both for HttpClient instances and for hub connections. Callers get a bearer
 * token from RequestAccessToken and pass it to each later call; each call creates and disposes its
 * own HttpClient from TopicsApiHttpClient, sends or reads JSON, and most failures raise
 * TopicsAPIException. For live updates, CreateHubConnection and then CreateTopicsHubProxy give a
 * proxy on which handlers are registered under the HUB_* event names.
 */
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Topics_DAL.Models;
using AldaBex.Helpers;

namespace AldaBex.Topics
{
    public class TopicsAPIProxy
    {
        /// <summary>
        /// Chosen by TopicsApiHttpClient and CreateHubConnection when Dev is false.
        /// </summary>
        private const string TOPICSAPI_URL_PROD = @"https://topics.service-host.example";
        /// <summary>
        /// Chosen when Dev is true; the trailing slash keeps relative paths resolving under the
        /// root.
        /// </summary>
        private const string TOPICSAPI_URL_DEV = "http://localhost:52744/";
        /// <summary>
        /// Hub name passed to CreateHubProxy; it must match the hub name registered on the server
        /// or calls through the proxy fail.
        /// </summary>
        private const string TOPICS_HUB = "TopicsHub";
        /// <summary>
        /// These event names are for registering handlers on the hub proxy; each string must match
        /// the client method name the server invokes.
        /// </summary>
        public const string HUB_TOPIC_NEW = "newTopic";
        public const string HUB_TOPIC_UPDATED = "updatedTopic";
        public const string HUB_TOPIC_DELETED = "deletedTopic";
        public const string HUB_COMMENT_NEW = "newComment";
        public const string HUB_COMMENT_DELETED = "deletedComment";
        public const string HUB_VIEWPOINT_NEW = "newViewPoint";
        public const string HUB_TYPING_STARTED = "startedTyping";
        public const string HUB_TYPING_STOPPED = "stoppedTyping";

        /// <summary>
        /// Defaults to the production address unless dev is true.
        /// </summary>
        public TopicsAPIProxy(bool dev = false)
        {
            Dev = dev;
        }

        /// <summary>
        /// Read each time a client or hub connection is created, so changing it affects only later
        /// calls.
        /// </summary>
        public bool Dev { get; set; }

        /// <summary>
        /// Uses the OAuth password grant and returns only the access_token field; if the JSON has
        /// no such field, the cast of the missing token yields null rather than an exception.
        /// </summary>
        public async System.Threading.Tasks.Task<string> RequestAccessToken(string username, string password, string clientSessionId = "")
        {
            using (var httpClient = TopicsApiHttpClient())
            {
                // The leading slash in "/token" resolves to the host root, so any path in the base
                // address is dropped.
                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(httpClient.BaseAddress, "/token")))
                {
                    // With a session id the query string replaces the plain "/token" address; the
                    // id is escaped for the query.
                    if(!string.IsNullOrEmpty(clientSessionId)) 
                    {
                        // Example: session id "a b" gives "/token?clientSessionId=a%20b".
                        request.RequestUri = new Uri(httpClient.BaseAddress, "/token?clientSessionId=" + Uri.EscapeDataString(clientSessionId));
                    }
                    // Sent as application/x-www-form-urlencoded, which the token endpoint expects
                    // for this grant.
                    request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                        {
                            { "grant_type", "password" },
                            { "username", username },
                            { "password", password }
                        });
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        // 503 gets its own message so callers can tell a down service from a
                        // rejected login.
                        if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            throw new TopicsAPIException("Service Unavailable");
                        }
                        else
                            throw new TopicsAPIException(@"No OK resonse from the Topics API");
                    }

                    try
                    {
                        // The body is read as a loose JObject because only one field is needed.
                        var auth = await response.Content.ReadAsAsync<JObject>();
                        return (string)auth["access_token"];
                    }
                    catch (Exception ex)
                    {
                        throw new TopicsAPIException("Error parsing response", ex);
                    }
                }
            }
        }
        public async System.Threading.Tasks.Task<IEnumerable<Topic>> GetTopics(string id, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Unlike the other routes, this path ends in a slash; the server route must accept
                // that form.
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + id + @"/topics/");
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await response.Content.ReadAsAsync<IEnumerable<Topic>>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<Topic> GetTopic(string id, string topicId, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + id + @"/topics/" + topicId);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await response.Content.ReadAsAsync<Topic>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<IEnumerable<Comment>> GetComments(string id, string topicGuid, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments");
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await response.Content.ReadAsAsync<IEnumerable<Comment>>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<Comment> PostComment(string id, string topicGuid, Comment comment, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // PostAsJsonAsync serializes the comment as the JSON request body; the returned
                // Comment is the server's copy, which may carry server-set fields.
                HttpResponseMessage response = await httpClient.PostAsJsonAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments", comment);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await response.Content.ReadAsAsync<Comment>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<Comment> PutComment(string id, string topicGuid, Comment comment, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The comment's own Id picks the resource, so the comment must not be null and its
                // Id must be set.
                HttpResponseMessage response = await httpClient.PutAsJsonAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments/" + comment.Id, comment);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<Comment>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<Comment> DeleteComment(string id, string topicGuid, string commentGuid, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.DeleteAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments/" + commentGuid);
                // Only 204 No Content counts as success; any other status, including 200, throws.
                if (!(response.StatusCode == HttpStatusCode.NoContent) )
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<Comment>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Returns the raw response with no status check, so the caller must inspect StatusCode and
        /// handle failure itself.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteViewPoint(string id, string topicGuid, string commentGuid, string viewpointGuid, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Awaited inside the using block so the client stays alive until the response
                // arrives.
                return await httpClient.DeleteAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments/" + commentGuid + @"/viewpoints/" + viewpointGuid);
            }
        }


        public async System.Threading.Tasks.Task<Topic> PostTopic(string id, Topic topic, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.PostAsJsonAsync(@"api/projects/" + id + @"/topics", topic);
                if (!response.IsSuccessStatusCode)
                {
                    // The error body is put into the message; example: status 400 with body
                    // "{...}" gives "BadRequest Response from the Topics API: {...}".
                    var content = await response.Content.ReadAsStringAsync();
                    throw new TopicsAPIException(string.Format("{0} Response from the Topics API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<Topic>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }
        /// <summary>
        /// Any success status is accepted, and the body is parsed as the deleted topic.
        /// </summary>
        public async System.Threading.Tasks.Task<Topic> DeleteTopic(string id, string topicGuid, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.DeleteAsync(@"api/projects/" + id + @"/topics/" + topicGuid);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<Topic>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// The route comes from topic.ProjectId and topic.Id, so both must be set on the object
        /// sent.
        /// </summary>
        public async System.Threading.Tasks.Task<Topic> PutTopic(Topic topic, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.PutAsJsonAsync(@"api/projects/" + topic.ProjectId + @"/topics/" + topic.Id, topic);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<Topic>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }
        public async System.Threading.Tasks.Task<ViewPoint> PostViewpoint(string id, string topicGuid, string commentGuid, ViewPoint viewpoint, string token)
        {

            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The viewpoint is created under the given project, topic and comment, which must
                // already exist.
                HttpResponseMessage response = await httpClient.PostAsJsonAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments/" + commentGuid + @"/viewpoints", viewpoint);
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new TopicsAPIException(string.Format("{0} Response from the Topics API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<ViewPoint>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<ViewPoint> PutViewpoint(string id, string topicGuid, string commentGuid, ViewPoint viewpoint, string token)
        {

            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The viewpoint's Id picks the resource to replace.
                HttpResponseMessage response = await httpClient.PutAsJsonAsync(@"api/projects/" + id + @"/topics/" + topicGuid + @"/comments/" + commentGuid + @"/viewpoints/" + viewpoint.Id, viewpoint);
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new TopicsAPIException(string.Format("{0} Response from the Topics API: {1}", response.StatusCode, content));
                }
                try
                {
                    return await response.Content.ReadAsAsync<ViewPoint>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Returns viewpoints across the whole project; the firstonly=true query asks the server to
        /// limit what is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<IEnumerable<ViewPoint>> GetViewpoints(string projectId, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + projectId + @"/viewpoints?firstonly=true");
                // Any non-success status, including server errors, gives null here, so callers
                // cannot tell an error from an empty result.
                if (!response.IsSuccessStatusCode)
                {
                    return null;   // may not be an error - if there are no viewpoints
                }

                try
                {
                    return await response.Content.ReadAsAsync<IEnumerable<ViewPoint>>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Overload limited to one comment's viewpoints; it uses the same null-on-failure rule as
        /// the project-wide form.
        /// </summary>
        public async System.Threading.Tasks.Task<IEnumerable<ViewPoint>> GetViewpoints(string projectId, string topicGuid, string commentGuid, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + projectId + @"/topics/" + topicGuid + @"/comments/" + commentGuid + @"/viewpoints");
                if (!response.IsSuccessStatusCode)
                {
                    return null;   // may not be an error - if there are no viewpoints
                }

                try
                {
                    return await response.Content.ReadAsAsync<IEnumerable<ViewPoint>>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        public async System.Threading.Tasks.Task<TopicProjectSettings> GetTopicProjectSettings(string id, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + id + @"/topicprojectsettings");
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await response.Content.ReadAsAsync<TopicProjectSettings>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// settings.Id is part of the route, so the settings object must already carry the server
        /// id.
        /// </summary>
        public async System.Threading.Tasks.Task<TopicProjectSettings> PutTopicProjectSettings(string id, Topics_DAL.Models.TopicProjectSettings settings, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.PutAsJsonAsync(@"api/projects/" + id + @"/topicprojectsettings/" + settings.Id, settings);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<TopicProjectSettings>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Creates settings for the project; the route has no settings id, so the server supplies
        /// it in the returned object.
        /// </summary>
        public async System.Threading.Tasks.Task<TopicProjectSettings> PostTopicProjectSettings(string id, Topics_DAL.Models.TopicProjectSettings settings, string token)
        {
            using (var httpClient = TopicsApiHttpClient(token))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = await httpClient.PostAsJsonAsync(@"api/projects/" + id + @"/topicprojectsettings", settings);
                if (!response.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }
                try
                {
                    return await response.Content.ReadAsAsync<TopicProjectSettings>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// Sends the bytes as one multipart part named "image" with file name "image.jpg" and type
        /// image/jpeg, whatever format the bytes actually hold.
        /// </summary>
        public async System.Threading.Tasks.Task<ViewPointImage> UploadImage(byte[] image, string token)
        {
            using (var client = TopicsApiHttpClient(token))
            {

                var content = new MultipartFormDataContent();
                var imageContent = new ByteArrayContent(image);
                imageContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");

                // The part name "image" is the form field the upload endpoint reads.
                content.Add(imageContent, "image", "image.jpg");

                var result = await client.PostAsync(@"api/images", content);
                // No Accept header is set for this call, unlike the others, but the body is still
                // parsed as ViewPointImage.
                if (!result.IsSuccessStatusCode)
                {
                    throw new TopicsAPIException(@"No OK resonse from the Topics API");
                }

                try
                {
                    return await result.Content.ReadAsAsync<ViewPointImage>();
                }
                catch (Exception ex)
                {
                    throw new TopicsAPIException("Error parsing response", ex);
                }
            }
        }

        /// <summary>
        /// A blank or default token creates a client without an Authorization header, as
        /// RequestAccessToken needs before a token exists.
        /// </summary>
        private HttpClient TopicsApiHttpClient(string token = "")
        {
            HttpClient httpClient = new HttpClient
            {
				BaseAddress = Dev ? new Uri(TOPICSAPI_URL_DEV) : new Uri(TOPICSAPI_URL_PROD)
			};
            if (!String.IsNullOrWhiteSpace(token))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            // The User-Agent is replaced with the shared helper's value on every client.
            httpClient.DefaultRequestHeaders.UserAgent.Clear();
            httpClient.DefaultRequestHeaders.UserAgent.Add(Helpers.UserAgent.GetUserAgent());
            return httpClient;
        }
        /// <summary>
        /// The connection is only created here; the caller must start it and later stop or dispose
        /// it.
        /// </summary>
        public HubConnection CreateHubConnection(string id, string token)
        {
            string url = Dev ? TOPICSAPI_URL_DEV : TOPICSAPI_URL_PROD;
            // The id is sent as a query-string value on the SignalR connection, so the server can
            // scope the connection to that id.
            HubConnection connection = new HubConnection(url, new Dictionary<string, string> { { "id", id } });
            // Unlike the HTTP factory, the header is added even when the token is empty.
            connection.Headers.Add("Authorization", "Bearer " + token);
            return connection;
        }

        /// <summary>
        /// With the SignalR client, hub proxies must be created before the connection is started,
        /// so call this between CreateHubConnection and Start.
        /// </summary>
        public IHubProxy CreateTopicsHubProxy(HubConnection hubConnection)
        {
            return hubConnection.CreateHubProxy(TOPICS_HUB);
        }
    }
}
