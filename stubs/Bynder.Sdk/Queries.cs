// Replacement for the Bynder SDK's settings and asset queries.
using System;
using System.Collections.Generic;

namespace Bynder.Sdk.Settings
{
    public class Configuration
    {
        public Uri BaseUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scopes { get; set; }
        public string RedirectUri { get; set; }
    }
}

namespace Bynder.Sdk.Query.Asset
{
    public class MediaQuery
    {
        public int? Page { get; set; }
        public int? Limit { get; set; }
        public string Keyword { get; set; }
        public IList<string> PropertyOptionId { get; set; }
    }

    public class MediaInformationQuery
    {
        public string MediaId { get; set; }
    }
}
