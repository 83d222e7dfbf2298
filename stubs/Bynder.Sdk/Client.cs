// Replacement for the Bynder SDK's client: a plain HTTP client of the Bynder API. The token of the
// client-credentials grant is sent as a bearer token on every later call; an answer that is not a
// success throws HttpRequestException with its status code.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Bynder.Sdk.Model;
using Bynder.Sdk.Query.Asset;
using Bynder.Sdk.Service.Asset;
using Bynder.Sdk.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bynder.Sdk.Service
{
    public interface IBynderClient : IDisposable
    {
        OAuthService GetOAuthService();
        IAssetService GetAssetService();
    }

    public static class ClientFactory
    {
        public static IBynderClient Create(Configuration configuration)
        {
            return new BynderClient(configuration);
        }
    }

    internal sealed class BynderClient : IBynderClient
    {
        private readonly Configuration _configuration;
        private readonly HttpClient _httpClient;

        public BynderClient(Configuration configuration)
        {
            _configuration = configuration;
            _httpClient = new HttpClient { BaseAddress = configuration.BaseUrl };
        }

        public OAuthService GetOAuthService()
        {
            return new OAuthService(_configuration, _httpClient);
        }

        public IAssetService GetAssetService()
        {
            return new AssetService(_httpClient);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }

    public class OAuthService
    {
        private readonly Configuration _configuration;
        private readonly HttpClient _httpClient;

        internal OAuthService(Configuration configuration, HttpClient httpClient)
        {
            _configuration = configuration;
            _httpClient = httpClient;
        }

        public async Task GetAccessTokenAsync()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = _configuration.ClientId,
                ["client_secret"] = _configuration.ClientSecret,
                ["scope"] = _configuration.Scopes
            });
            using (var response = await _httpClient.PostAsync("v6/authentication/oauth2/token", form))
            {
                response.EnsureSuccessStatusCode();
                var token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"];
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }
    }
}

namespace Bynder.Sdk.Service.Asset
{
    public interface IAssetService
    {
        Task<IDictionary<string, Metaproperty>> GetMetapropertiesAsync();
        Task<IList<Media>> GetMediaListAsync(MediaQuery query);
        Task<Media> GetMediaInfoAsync(MediaInformationQuery query);
    }

    internal sealed class AssetService : IAssetService
    {
        private readonly HttpClient _httpClient;

        public AssetService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<IDictionary<string, Metaproperty>> GetMetapropertiesAsync()
        {
            return GetAsync<IDictionary<string, Metaproperty>>("api/v4/metaproperties/");
        }

        public Task<IList<Media>> GetMediaListAsync(MediaQuery query)
        {
            var fields = new List<string>();
            if (query.Page != null) fields.Add("page=" + query.Page);
            if (query.Limit != null) fields.Add("limit=" + query.Limit);
            if (query.Keyword != null) fields.Add("keyword=" + Uri.EscapeDataString(query.Keyword));
            if (query.PropertyOptionId != null)
            {
                fields.Add("propertyOptionId=" + Uri.EscapeDataString(string.Join(",", query.PropertyOptionId)));
            }
            return GetAsync<IList<Media>>("api/v4/media/?" + string.Join("&", fields));
        }

        public Task<Media> GetMediaInfoAsync(MediaInformationQuery query)
        {
            return GetAsync<Media>("api/v4/media/" + Uri.EscapeDataString(query.MediaId) + "/");
        }

        private async Task<T> GetAsync<T>(string path)
        {
            using (var response = await _httpClient.GetAsync(path))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
