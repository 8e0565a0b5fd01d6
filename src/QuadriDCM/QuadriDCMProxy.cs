/*
 * Queries a SOAP endpoint with HTTP digest authentication and either maps the reply into model
 * objects or returns the parsed XML. Each public method builds a body with NVDB and posts it
 * through RunQuadriSoapQuery. That method makes and disposes a fresh HttpClient per call from the
 * connection properties, posts to ApplicationName/soap, turns transport, status and parsing
 * failures into QuadriDCMException, and parses the reply after dropping characters XML forbids.
 * Address, Port, UserName and Password must be set first. SSL picks the scheme, and OrganizationId
 * adds an optional header.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Web.Resources.Helpers;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Threading.Tasks;
using AldaBex.Helpers;
using AldaBex.QuadriDCM.Models;
using AldaBex.QuadriDCM.QueryBuilder;

namespace AldaBex.QuadriDCM
{
    public class QuadriDCMProxy
    {
        public string Address { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ApplicationName { get; set; }
        public bool SSL { get; set; }
        public string OrganizationId { get; set; }

        /// <summary>
        /// Unfiltered request. The result is mapped but, unlike GetTaskTypesWithFilter, not counted
        /// or capped.
        /// </summary>
        public async Task<List<QuadriDCMTaskType>> GetTaskTypes(long qmsProjectId, string qmsSchemaName)
        {
            var response = await RunQuadriSoapQuery(NVDB.GetTaskTypes(qmsProjectId), qmsSchemaName, "gettasktypes").ConfigureAwait(false);

            return EasyAccessMappingHelper.MapToQuadriDCMTaskTypes(response);
        }

        /// <summary>
        /// Rejects a tree of more than 5000 nodes counted at every depth; exactly 5000 passes. The
        /// reply is fully fetched and mapped before the check.
        /// </summary>
        public async Task<List<QuadriDCMTaskType>> GetTaskTypesWithFilter(long qmsProjectId, string qmsSchemaName)
        {
            var response = await RunQuadriSoapQuery(NVDB.GetTaskTypesWithFilter(qmsProjectId), qmsSchemaName, "gettasktypes").ConfigureAwait(false);

            var taskTypes = EasyAccessMappingHelper.MapToQuadriDCMTaskTypes(response);

            int totalNodeCount = TotalNodeCount(taskTypes);
            if (totalNodeCount > 5000)
            {
                throw new QuadriDCMException("Too many tasks to display (" + totalNodeCount + ")");
            }

            return taskTypes;
        }

        /// <summary>
        /// Counts the items at this level plus all descendants, with a null list counting 0.
        /// Example: one root with two children that each hold one leaf gives 1 + 2 + 1 + 1 = 5.
        /// </summary>
        public int TotalNodeCount(IEnumerable<QuadriDCMTaskType> collection)
        {
            return collection is null ? 0 : collection.Count() + collection.Sum((node) => TotalNodeCount(node.QuadriDCMTaskTypes));
        }

        /// <summary>
        /// A period filter needs both dates; with either one missing, NVDB sends only the project
        /// id.
        /// </summary>
        public async Task<List<QuadriDCMTransaction>> GetChangeLog(long qmsProjectId, string qmsSchemaName, DateTime? startDate, DateTime? endDate)
        {
            var response = await RunQuadriSoapQuery(NVDB.GetChangeLog(qmsProjectId, startDate, endDate), qmsSchemaName, "getchangelog").ConfigureAwait(false);

            return EasyAccessMappingHelper.MapToQuadriDCMTransactions(response);
        }

        /// <summary>
        /// The GetFeatures overloads return the parsed reply unmapped. "getfeatures" only names the
        /// call in parse error messages.
        /// </summary>
        public async Task<XElement> GetFeatures(string projectId, string featureTypeId, string featureId, string qmsSchemaName)
        {
            return await RunQuadriSoapQuery(NVDB.GetFeatures(projectId, featureTypeId, featureId), qmsSchemaName, "getfeatures").ConfigureAwait(false);
        }

        /// <summary>
        /// ft must not be null, because NVDB loops over it. Each entry becomes one selected feature
        /// type.
        /// </summary>
        public async Task<XElement> GetFeatures(string projectId, string[] ft, string qmsSchemaName)
        {
            return await RunQuadriSoapQuery(NVDB.GetFeatures(projectId, ft), qmsSchemaName, "getfeatures").ConfigureAwait(false);
        }

        /// <summary>
        /// Sends only the task type, with no feature query.
        /// </summary>
        public async Task<XElement> GetTaskFeatures(string projectId, string qmsSchemaName)
        {
            return await RunQuadriSoapQuery(NVDB.GetTaskFeatures(projectId), qmsSchemaName, "getfeatures").ConfigureAwait(false);
        }

        /// <summary>
        /// Narrows the request to one attribute type of one feature.
        /// </summary>
        public async Task<XElement> GetFeatures(string projectId, string featureTypeId, string featureId, string attributeTypeId, string qmsSchemaName)
        {
            return await RunQuadriSoapQuery(NVDB.GetFeatures(projectId, featureTypeId, featureId, attributeTypeId), qmsSchemaName, "getfeatures").ConfigureAwait(false);
        }

        /// <summary>
        /// Searches a square of side 2 × radius around (x, y) in the given CRS. When taskTypeId is
        /// blank, projectId serves as the task type and ft picks the feature types; otherwise ft is
        /// not used.
        /// </summary>
        public async Task<XElement> GetFeatures(string projectId, string taskTypeId, string horizontalCRS, string verticalCRS, double x, double y, double radius, string[] ft, string qmsSchemaName)
        {
            return await RunQuadriSoapQuery(NVDB.GetFeatures(projectId, taskTypeId, horizontalCRS, verticalCRS, x, y, radius, ft), qmsSchemaName, "getfeatures").ConfigureAwait(false);
        }

        private async Task<XElement> RunQuery(string inputQuery, string modelSchemaName, string requestUri)
        {
            var content = new StringContent(inputQuery);

            using (var quadriDCMHttpClient = QuadriDCMHttpClient(modelSchemaName))
            {
                var url = string.Format("nvdb/portal/{0}", requestUri);
                var response = await quadriDCMHttpClient.PostAsync(url, content).ConfigureAwait(false);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new QuadriDCMException("Failed to authorize with QuadriDCM");
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new QuadriDCMException("No valid response from QuadriDCM.");
                }

                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                try
                {
                    return XElement.Parse(text);
                }
                catch (Exception e)
                {
                    throw new QuadriDCMException("Error parsing response from QuadriDCM " + requestUri + ".", e);
                }
            }
        }

        /// <summary>
        /// Handles 401, 503 and 500 explicitly. Other statuses are not checked, so any other error
        /// body goes to the parser and, if it is not XML, surfaces as the parse error naming
        /// requestUri.
        /// </summary>
        private async Task<XElement> RunQuadriSoapQuery(string inputQuery, string modelSchemaName, string requestUri)
        {
            var content = new StringContent(inputQuery);

            using (var quadriDCMHttpClient = QuadriDCMHttpClient(modelSchemaName))
            {
                // A blank ApplicationName is replaced by "quadri" on the instance itself, so later
                // calls and readers of the property see that value. This runs after
                // QuadriDCMHttpClient, so a missing connection setting is reported first.
                if (String.IsNullOrWhiteSpace(ApplicationName))
                {
                    ApplicationName = "quadri";
                }

                // The base address has no path, so the relative URL resolves from the root; with
                // the default it becomes /quadri/soap.
                var url = string.Format("{0}/soap", ApplicationName);
                HttpResponseMessage response;
                try
                {
                    // Timeouts surface here as exceptions too, so they are wrapped together with
                    // the base address like connection failures.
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

                if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    throw new QuadriDCMException("Error from " + quadriDCMHttpClient.BaseAddress);
                }

                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                try
                {
                    // Cleaning must come before parsing, since XElement.Parse rejects characters
                    // XML 1.0 forbids.
                    return XElement.Parse(CleanInvalidXmlChars(text));
                }
                catch (Exception e)
                {
                    throw new QuadriDCMException("Error parsing response from QuadriDCM " + requestUri + ".", e);
                }
            }
        }

        /// <summary>
        /// Same filter as in QuadriCloudProxy: surrogates are kept, so characters above U+FFFF
        /// survive. Example: x, U+0008, y becomes xy.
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
        /// Validates modelSchemaName, Address, Port, UserName and Password in that order, throwing
        /// on the first blank one. Port is appended right after Address, so Address must be a bare
        /// host for the port to land in the authority. The caller disposes the client, and the
        /// client also disposes its handler.
        /// </summary>
        public HttpClient QuadriDCMHttpClient(string modelSchemaName)
        {
            if (string.IsNullOrWhiteSpace(modelSchemaName))
            {
                throw new QuadriDCMException("Please provide a valid model schema.");
            }

            if (string.IsNullOrWhiteSpace(Address))
            {
                throw new QuadriDCMException("Please provide a valid Quadri server address.");
            }

            if (string.IsNullOrWhiteSpace(Port))
            {
                throw new QuadriDCMException("Please provide a valid port for Quadri server.");
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                throw new QuadriDCMException("Please provide a valid username for Quadri server.");
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                throw new QuadriDCMException("Please provide a valid password for Quadri server.");
            }

            Uri baseAddress = null;
            if (SSL)
            {
                baseAddress = new Uri(string.Format("https://{0}:{1}", Address, Port));
            }
            else
            {
                baseAddress = new Uri(string.Format("http://{0}:{1}", Address, Port));
            }


            // The credentials are registered for Digest only and under the base address, so they
            // are offered only to Digest challenges for URIs under that prefix. PreAuthenticate
            // lets the handler send them on later requests once the first challenge has been
            // answered.
            var credentialCache = new CredentialCache();
            credentialCache.Add(
                  baseAddress,
                  "Digest",
                  new NetworkCredential(UserName, Password)
            );
            var handler = new HttpClientHandler
            {
                Credentials = credentialCache,
                PreAuthenticate = true
            };
            var httpClient = new HttpClient(handler);
            httpClient.BaseAddress = baseAddress;
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));
            httpClient.DefaultRequestHeaders.Add("SOAPAction", "soap");
            httpClient.DefaultRequestHeaders.Add("TransactionID", "0");
            httpClient.DefaultRequestHeaders.Add("ModelSchemaName", modelSchemaName);

            // The check is IsNullOrEmpty, not IsNullOrWhiteSpace, so a whitespace-only
            // OrganizationId is still sent.
            if (!string.IsNullOrEmpty(OrganizationId))
            {
                httpClient.DefaultRequestHeaders.Add("TcpsOrganizationId", OrganizationId);
            }

            httpClient.DefaultRequestHeaders.UserAgent.Clear();
            httpClient.DefaultRequestHeaders.UserAgent.Add(Helpers.UserAgent.GetUserAgent());

            return httpClient;
        }
    }
}
