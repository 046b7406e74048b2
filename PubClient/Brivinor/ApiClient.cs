/*
 * Calls the briviNor third-party HTTP API with a bearer access token. DiscoveryAsync uses the
 * configured API base URI, so App.Current.appConfig must already be loaded. The other two calls
 * reach the clinic endpoints through the Domain and Path of a DiscoveryInfo supplied by the
 * caller. Each call creates and disposes its own HttpClient and catches every exception, logging
 * it and returning null, so callers must test for null rather than catch.
 */
using IdentityModel.Client;
using Newtonsoft.Json.Linq;
using PubClient.Brivinor.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace PubClient.Brivinor
{
    internal class ApiClient
    {
        public static async Task<DiscoveryResponse?> DiscoveryAsync(string accessToken)
        {
            try
            {
                using var client = new HttpClient()
                {
                    BaseAddress = new Uri(App.Current.appConfig.BrivinorApiBaseUri + "/api/third-party/v2/")
                };

                client.SetBearerToken(accessToken);
                // The request resolves to
                // ".../api/third-party/v2/api-discovery-by-name-and-version".
                var uriBuilder = new UriBuilder(new Uri(client.BaseAddress, "api-discovery-by-name-and-version"));

                // An empty ParseQueryString collection is used because its ToString URL-encodes
                // the pairs, giving "discoveryName=third-party&version=2".
                System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
                query["discoveryName"] = "third-party";
                query["version"] = "2";
                uriBuilder.Query = query.ToString();

                using var response = await client.GetAsync(uriBuilder.Uri);
                if (response.IsSuccessStatusCode)
                {
                    return JsonSerializer.Deserialize<DiscoveryResponse>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    Utils.Log($"ERROR when calling Discovery api: {response.StatusCode}");
                    // The error body is read synchronously with .Result, only so it can be logged.
                    Utils.Log(response.Content.ReadAsStringAsync().Result);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: " + ex.Message);
                return null;
            }
        }

        public static async Task<List<Clinic>?> GetClinicsAsync(string accessToken,
            DiscoveryInfo discoveryInfo)
        {
            try
            {
                using var client = new HttpClient { BaseAddress = new Uri(discoveryInfo.Domain) };

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.SetBearerToken(accessToken);

                // The clinic list is fetched from "<Domain>/<Path>/related-accounts", with both
                // parts taken from discovery rather than from the config.
                var requestUri = new Uri(client.BaseAddress, discoveryInfo.Path + "/related-accounts");
                using var response = await client.GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    // Only the data list of the Clinics wrapper is returned; this ReadAsAsync
                    // overload uses the formatter-based JSON reader, unlike the System.Text.Json
                    // calls in the other two methods.
                    return (await response.Content.ReadAsAsync<Clinics>()).data;
                }
                else
                {
                    Utils.Log($"ERROR when getting briviNor clinics: {response.StatusCode}");
                    Utils.Log(response.Content.ReadAsStringAsync().Result);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Like the two calls above, a network error or a failed status returns null.
        /// </summary>
        public static async Task<PairResponse> PairWithClinicAsync(
            PairRequest request,
            string accessToken,
            DiscoveryInfo discoveryInfo)
        {
            try
            {
                using var client = new HttpClient { BaseAddress = new Uri(discoveryInfo.Domain) };

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.SetBearerToken(accessToken);

                var options = new JsonSerializerOptions() { WriteIndented = true };
                // The PairRequest is sent as an indented UTF-8 JSON body.
                var data = new StringContent(JsonSerializer.Serialize(request, options), Encoding.UTF8, "application/json");
                var requestUri = new Uri(client.BaseAddress, discoveryInfo.Path + "/pair-account");
                // Pairing uses PUT to "<Domain>/<Path>/pair-account".
                using var response = await client.PutAsync(requestUri, data);
                PairResponse? result = null;

                // Unlike the other calls, a failed status here is not logged; result simply stays
                // null.
                if (response.IsSuccessStatusCode)
                {
                    result = JsonSerializer.Deserialize<PairResponse>(await response.Content.ReadAsStringAsync());
                }

                return result;
            }
            catch (Exception ex)
            {
                Utils.Log("ERROR: " + ex.Message);
                return null;
            }
        }
    }
}
