/*
 * Wraps HTTP calls to a map service and returns its JSON as model objects. Each public call builds
 * a new HttpClient through QuadriMapServiceHttpClient, which takes its base address from
 * CurrentUrl. CurrentUrl checks the app setting first, then the URL given to the constructor, then
 * the built-in production address. A non-success status raises EasyAccessAPIException, except that
 * a 404 from the map lookups returns null. The TMS helpers only build strings, from the
 * constructor URL.
 */
using Polly;
using Polly.Extensions.Http;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using EasyAccess_DAL.Models;
using AldaBex.EasyAccess;
using AldaBex.EasyAccess.Models;

namespace AldaBex.QuadriMapService
{
    public class QuadriMapServiceAPIProxy
    {
		/// <summary>
		/// Last fallback in CurrentUrl, used when neither the app setting nor the constructor URL
		/// holds any non-blank text.
		/// </summary>
		public const string QUADRIMAPS_PROD = @"https://maps.service-host.example";

		/// <summary>
		/// The URL may be null or blank; CurrentUrl then falls through to the production address.
		/// </summary>
		public QuadriMapServiceAPIProxy(string quadriMapServiceApiProxyUrl)
        {
            QuadriMapServiceAPIProxyUrl = quadriMapServiceApiProxyUrl;
        }

        private string QuadriMapServiceAPIProxyUrl { get; set; }

		/// <summary>
		/// Example: with the setting "QuadriMapsUrl" present, a constructor URL is ignored; with
		/// the setting blank or whitespace, the constructor URL wins, and if that is blank too the
		/// production constant is used. A malformed non-blank value makes new Uri throw
		/// UriFormatException.
		/// </summary>
		public Uri CurrentUrl()
		{
			var quadriMapsStringUrl = System.Configuration.ConfigurationManager.AppSettings["QuadriMapsUrl"];
			if(!string.IsNullOrWhiteSpace(quadriMapsStringUrl))
			{
				return new Uri(quadriMapsStringUrl);
			}

            if (!string.IsNullOrWhiteSpace(QuadriMapServiceAPIProxyUrl))
            {
                return new Uri(QuadriMapServiceAPIProxyUrl);
            }

            return new Uri(QUADRIMAPS_PROD);
		}

		public async Task<StorageInformation> GetStorageInformation(string token)
		{
			// The client is disposed when the using block ends, so each call opens its own
			// connection setup and shares no state with other calls.
			using (var httpClient = QuadriMapServiceHttpClient(token))
			{
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				HttpResponseMessage response = await httpClient.GetAsync(@"api/maps/storageinformation");
				if (!response.IsSuccessStatusCode)
				{
					throw new EasyAccessAPIException(@"No OK response from the Quadri Map Service API");
				}

				try
				{
					// A body that cannot be deserialized is rethrown with the original exception
					// kept as the inner exception.
					return (await response.Content.ReadAsAsync<StorageInformation>());
				}
				catch (Exception ex)
				{
					throw new EasyAccessAPIException("Error parsing response", ex);
				}
			}
		}

		#region Map
		public async System.Threading.Tasks.Task<List<Map>> GetMaps(string projectID, string token)
		{
			using (var httpClient = QuadriMapServiceHttpClient(token))
			{
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + projectID + @"/maps");
				// A missing project yields null rather than an exception, so callers must check
				// for null before using the list.
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					return null;
				}
				else if (!response.IsSuccessStatusCode)
				{
					throw new EasyAccessAPIException(@"No OK response from the Quadri Map Service API");
				}

				try
				{
					return await response.Content.ReadAsAsync<List<Map>>();
				}
				catch (Exception)
				{
					// Here the parse error is rethrown without the original exception attached.
					throw new EasyAccessAPIException("Error parsing response");
				}
			}
		}
		public async System.Threading.Tasks.Task<Map> GetMap(string projectID, string mapID, string token)
		{
			using (var httpClient = QuadriMapServiceHttpClient(token))
			{
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				// Both ids are joined into the path without escaping, so characters such as '/' or
				// '?' in them change the route.
				HttpResponseMessage response = await httpClient.GetAsync(@"api/projects/" + projectID + @"/maps/" + mapID);
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					return null;
				}
				else if (!response.IsSuccessStatusCode)
				{
					throw new EasyAccessAPIException(@"No OK response from the Quadri Map Service API");
				}

				try
				{
					return await response.Content.ReadAsAsync<Map>();
				}
				catch (Exception)
				{
					throw new EasyAccessAPIException("Error parsing response");
				}
			}
		}
		#endregion

		/// <summary>
		/// A null, empty or whitespace token sends the request with no Authorization header.
		/// </summary>
		private HttpClient QuadriMapServiceHttpClient(string token = "")
		{
			HttpClient httpClient = new HttpClient
			{
				BaseAddress = CurrentUrl()
			};
			if (!String.IsNullOrWhiteSpace(token))
			{
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
			}
			// The User-Agent is cleared and replaced with the shared helper's value for every
			// client.
			httpClient.DefaultRequestHeaders.UserAgent.Clear();
			httpClient.DefaultRequestHeaders.UserAgent.Add(Helpers.UserAgent.GetUserAgent());
			return httpClient;
		}
		public string GetTmsUrl(Map map)
		{
			return QuadriMapServiceAPIProxyUrl + @"/api/projects/" + map.ProjectId + @"/maps/"+map.Id+@"/tms";
		}
		public string GetProjectTmsUrl(Map map)
		{
			return QuadriMapServiceAPIProxyUrl + @"/api/projects/" + map.ProjectId + @"/maps/tms";
		}
	}
}
