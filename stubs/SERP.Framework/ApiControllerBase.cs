// Replacement for the maker's framework (no registry serves it): runs an action for the caller
// and wraps its result, or its error, in the response envelope.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SERP.Framework.ApiUtils.Responses;
using SERP.Framework.ApiUtils.Utils;
using SERP.Framework.Common;

namespace SERP.Framework.ApiUtils.Controllers
{
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly ILogger _logger;

        protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger logger)
        {
            _httpRequestHelper = httpRequestHelper;
            _logger = logger;
        }

        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> func)
        {
            var user = _httpRequestHelper.GetUser(Request);
            if (user == null)
            {
                return StatusCode(401, new Response<object>(401, "Unauthorized", null));
            }
            try
            {
                return Ok(new Response<T>(200, "Success", await func(user, _httpRequestHelper.GetApplicationId(Request))));
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException)
            {
                _logger.LogWarning(e, "Bad request");
                return BadRequest(new Response<object>(400, e.Message, null));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Request failed");
                return StatusCode(500, new Response<object>(500, "Internal server error", null));
            }
        }
    }
}
