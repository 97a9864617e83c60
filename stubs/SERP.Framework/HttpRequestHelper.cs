// Replacement for the maker's framework and stand-in for the sign-in service, which is not rebuilt:
// the caller is read from the Bearer JWT's payload (claim "applicationId") WITHOUT checking its
// signature, because the service that signs tokens is not part of this program.
using System;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;
using SERP.Framework.Common;

namespace SERP.Framework.ApiUtils.Utils
{
    public interface IHttpRequestHelper
    {
        RequestUser GetUser(HttpRequest request);
        Guid? GetApplicationId(HttpRequest request);
    }

    public class HttpRequestHelper : IHttpRequestHelper
    {
        public RequestUser GetUser(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var parts = header.StartsWith("Bearer ") ? header.Substring(7).Split('.') : Array.Empty<string>();
            if (parts.Length != 3) return null;
            try
            {
                var claims = JObject.Parse(Encoding.UTF8.GetString(Base64UrlTextEncoder.Decode(parts[1])));
                return new RequestUser { ApplicationId = Guid.Parse((string)claims["applicationId"]) };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Guid? GetApplicationId(HttpRequest request)
        {
            return Guid.TryParse(request.Headers["X-ApplicationId"], out var id) ? id : null;
        }
    }
}
