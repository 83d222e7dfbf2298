using Bynder.Sdk.Query.Asset;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace BynderProvider.Utilities
{
    public static class BynderApiHelpers
    {
        public static MediaQuery PrepareMediaQuery(int pageIndex, int pageSize)
        {
            // The host counts pages from 0, the API from 1.
            return new MediaQuery
            {
                Page = pageIndex + 1,
                Limit = pageSize
            };
        }

        public static MediaQuery PrepareMediaQuery(int pageIndex, int pageSize, string searchTerm)
        {
            var query = PrepareMediaQuery(pageIndex, pageSize);
            query.Keyword = searchTerm;
            return query;
        }

        public static MediaQuery PrepareMediaQuery(int pageIndex, int pageSize, IList<string> propertyOptions)
        {
            var query = PrepareMediaQuery(pageIndex, pageSize);
            query.PropertyOptionId = propertyOptions;
            return query;
        }

        /// <summary>
        /// A web application firewall in front of the API answers 403 Forbidden. The rejection may
        /// be wrapped, as in the AggregateException that Task.Result throws.
        /// </summary>
        public static bool IsWAFException(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is HttpRequestException httpException && httpException.StatusCode == HttpStatusCode.Forbidden)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
