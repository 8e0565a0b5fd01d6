/*
 * Queries a SOAP endpoint with bearer token authentication and maps the replies into model
 * objects. Each public query builds its body with NVDB and posts it through RunQuadriSoapQuery.
 * That method creates and disposes a fresh HttpClient per call from Address and AccessToken,
 * strips characters XML forbids and parses the reply, then leaves mapping to
 * EasyAccessMappingHelper. Address and AccessToken must be set before any query. Transport, status
 * and parsing failures surface as QuadriDCMException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Cyvovo.Web.Resources.Helpers;
using System.Xml.Linq;
using System.Threading.Tasks;
using AldaBex.Helpers;
using AldaBex.QuadriDCM.Models;
using AldaBex.QuadriDCM.QueryBuilder;

namespace AldaBex.QuadriDCM
{
    public class QuadriCloudProxy
    {
        public string Address { get; set; }
        public string AccessToken { get; set; }

        /// <summary>
        /// projectId only goes into the TcpsProjectId header, while qmsProjectId goes into the SOAP
        /// body. NVDB uses the period only when both dates are given.
        /// </summary>
        public async Task<List<QuadriDCMTransaction>> GetChangeLog(string projectId, long qmsProjectId, string qmsSchemaName, DateTime? startDate, DateTime? endDate)
        {
            var response = await RunQuadriSoapQuery(NVDB.GetChangeLog(qmsProjectId, startDate, endDate), qmsSchemaName, projectId, "getchangelog").ConfigureAwait(false);

            return EasyAccessMappingHelper.MapToQuadriDCMTransactions(response);
        }

        /// <summary>
        /// Counts the nodes of the mapped tree at every depth and rejects more than 5000; exactly
        /// 5000 passes. The check runs after the whole reply has been downloaded, parsed and
        /// mapped.
        /// </summary>
        public async Task<List<QuadriDCMTaskType>> GetTaskTypesWithFilter(string projectId, long qmsProjectId, string qmsSchemaName)
        {
            var response = await RunQuadriSoapQuery(NVDB.GetTaskTypesWithFilter(qmsProjectId), qmsSchemaName, projectId, "gettasktypes").ConfigureAwait(false);

            var taskTypes = EasyAccessMappingHelper.MapToQuadriDCMTaskTypes(response);

            int totalNodeCount = TotalNodeCount(taskTypes);
            if (totalNodeCount > 5000)
            {
                throw new QuadriDCMException("Too many tasks to display (" + totalNodeCount + ")");
            }

            return taskTypes;
        }

        /// <summary>
        /// The count is the items at this level plus, recursively, those under each item, with a
        /// null list counting 0. Example: two roots, one with three leaf children and one with null
        /// children, give 2 + 3 + 0 = 5.
        /// </summary>
        public int TotalNodeCount(IEnumerable<QuadriDCMTaskType> collection)
        {
            return collection is null ? 0 : collection.Count() + collection.Sum((node) => TotalNodeCount(node.QuadriDCMTaskTypes));
        }

        /// <summary>
        /// Removes each UTF-16 code unit outside tab, line feed, carriage return, U+0020 to U+D7FF
        /// and U+E000 to U+FFFD. Surrogate code units are also listed as allowed, so characters
        /// above U+FFFF, stored as surrogate pairs, are kept. Example: a, U+0001, b, U+FFFE, c
        /// becomes abc.
        /// </summary>
        private string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";

            return Regex.Replace(text, re, "");
        }

        /// <summary>
        /// Posts to quadri/soap below the base address. Network failures, 401 and 503 become
        /// QuadriDCMException. Other statuses are not checked, so their body goes on to parsing,
        /// and a non-XML body raises the parse error. requestUri appears only in that message.
        /// </summary>
        private async Task<XElement> RunQuadriSoapQuery(string inputQuery, string modelSchemaName, string projectId, string requestUri)
        {
            var content = new StringContent(inputQuery);

            using (var quadriDCMHttpClient = QuadriCloudHttpClient(modelSchemaName, projectId))
            {
                var url = "quadri/soap";
                HttpResponseMessage response;
                try
                {
                    response = await quadriDCMHttpClient.PostAsync(url, content).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw new QuadriDCMException("An error occured with your Quadri connection to " + quadriDCMHttpClient.BaseAddress, e);
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new QuadriDCMException("Failed to authorize with your Quadri server at " + quadriDCMHttpClient.BaseAddress);
                }

                if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    throw new QuadriDCMException("Model unavailable in Quadri");
                }

                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                try
                {
                    // Cleaning must come first because XElement.Parse throws on characters XML 1.0
                    // forbids, such as U+0001.
                    return XElement.Parse(CleanInvalidXmlChars(text));
                }
                catch (Exception e)
                {
                    throw new QuadriDCMException("Error parsing response from Quadri Cloud " + requestUri + ".", e);
                }
            }
        }

        /// <summary>
        /// Checks Address, modelSchemaName and AccessToken in that order and throws on the first
        /// blank one. projectId is not checked. The caller owns the returned client;
        /// RunQuadriSoapQuery disposes it through using.
        /// </summary>
        public HttpClient QuadriCloudHttpClient(string modelSchemaName, string projectId)
        {
            if (string.IsNullOrWhiteSpace(Address))
            {
                throw new QuadriDCMException("Please provide a valid address.");
            }

            if (string.IsNullOrWhiteSpace(modelSchemaName))
            {
                throw new QuadriDCMException("Please provide a valid model schema.");
            }

            if (string.IsNullOrWhiteSpace(AccessToken))
            {
                throw new QuadriDCMException("Please provide a valid access token.");
            }

            // Address is taken as host and optional path, and HTTPS is always used. The base address
            // ends in "/" so that the relative "quadri/soap" goes below the path instead of replacing
            // its last segment.
            var baseAddress = new Uri(string.Format("https://{0}{1}", Address, Address.EndsWith("/") ? "" : "/"));

            var httpClient = new HttpClient { BaseAddress = baseAddress };
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));
            // These fixed SOAP headers, plus the per-call schema and project id headers, travel on
            // every request this client sends.
            httpClient.DefaultRequestHeaders.Add("SOAPAction", "soap");
            httpClient.DefaultRequestHeaders.Add("TransactionID", "0");
            httpClient.DefaultRequestHeaders.Add("ModelSchemaName", modelSchemaName);
            // AccessToken is sent unchanged under the Bearer scheme.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            httpClient.DefaultRequestHeaders.Add("TcpsProjectId", projectId);
            httpClient.DefaultRequestHeaders.UserAgent.Clear();
            httpClient.DefaultRequestHeaders.UserAgent.Add(Helpers.UserAgent.GetUserAgent());

            return httpClient;
        }
    }
}
