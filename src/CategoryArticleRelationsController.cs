/*
 * Exposes HTTP endpoints that read and write the category links of one article, using
 * article-based URLs while sitting under the categories route prefix. Every action runs its work
 * inside the inherited ExecuteFunction wrapper, which supplies the calling user and an optional
 * application id. Both the POST and PUT actions map the request body into ArticleObjectRelation
 * records for IArticleObjectRelationRepository.SaveAsync. The read action builds a paged query
 * from the query string and asks the same repository for the article's categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using SERP.ContentService.Business;
using SERP.ContentService.Entities;
using SERP.ContentService.Models;
using SERP.Framework.ApiUtils.Controllers;
using SERP.Framework.ApiUtils.Responses;
using SERP.Framework.ApiUtils.Utils;
using SERP.Framework.Common;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace SERP.ArticlesService.Apis
{
    /// <summary>
    /// CategoryArticleRelationsController to manage the categories of an article
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/categories")]
    [ApiController]
    public class CategoryArticleRelationsController : ApiControllerBase
    {
        private readonly ICategoryService _categoryService;
        private readonly IArticleObjectRelationRepository _relationRepository;

        /// <summary>
        /// httpRequestHelper and logger go to ApiControllerBase; the repository and category
        /// service are kept in readonly fields for the actions.
        /// </summary>
        public CategoryArticleRelationsController(IArticleObjectRelationRepository relationRepository
            , ICategoryService categoryService
            , IHttpRequestHelper httpRequestHelper, ILogger<CategoryArticleRelationsController> logger) 
            : base(httpRequestHelper, logger)
        {
            _categoryService = categoryService;
            _relationRepository = relationRepository;
        }

        /// <summary>
        /// Get all categories of an article
        /// </summary>
        [HttpGet("/v{api-version:apiVersion}/articles/{id}/categories")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleObjectRelation>), 200)]
        public async Task<IActionResult> GetAllCategoryOfAnArticle(Guid id
            , [FromQuery] int page = 1
            , [FromQuery] int size = 20
            , [FromQuery] string sort = ""
            , [FromQuery] string filter = "{ }")
        {
            // The template starts with "/", so ASP.NET Core ignores the controller's categories
            // prefix and the path is /v1/articles/{id}/categories.
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                // An explicit application id wins over the user's own. For example, a null
                // applicationId with a user whose ApplicationId is A means the query runs against
                // A.
                var appId = applicationId ?? user.ApplicationId;

                // The default filter "{ }" yields a model with default property values. Malformed
                // JSON makes DeserializeObject throw inside the callback.
                var queryModel = JsonConvert.DeserializeObject<ArticleRelationQueryModel>(filter);
                // Sort, paging and application id are set after deserialization, so the
                // query-string values replace any matching values given inside filter.
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.ApplicationId = appId;

                var categories = await _relationRepository.GetCategoriesByArticleAsync(appId, id, queryModel);
                return categories;
            });

            return result;
        }

        /// <summary>
        /// Add categories of an article
        /// </summary>
        /// <param name="id">article id</param>
        /// <param name="relationModels">list of relations value, order with category and indicator main</param>
        [HttpPost("/v{api-version:apiVersion}/articles/{id}/categories")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleObjectRelation>), 200)]
        public async Task<IActionResult> AddCategoriesOfAnArticle(Guid id, [FromBody] List<CategoryRelationRequestModel> relationModels)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;

                // ArticleId always comes from the route, not the body. Select is lazy, so the
                // relations are only created as SaveAsync enumerates them. A null body makes
                // Select throw ArgumentNullException.
                var categories = await _relationRepository.SaveAsync(appId, relationModels.Select(x => new ArticleObjectRelation
                {
                    CategoryId = x.CategoryId,
                    ArticleId = id,
                    IsMainCategory = x.IsMainCategory,
                    Order = x.Order
                }));
                return categories;
            });
            return result;
        }

        /// <summary>
        /// Update categories of an article
        /// </summary>
        /// <param name="id">article id</param>
        /// <param name="relationModels">list of relations value, order with category and indicator main</param>
        [HttpPut("/v{api-version:apiVersion}/articles/{id}/categories")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleObjectRelation>), 200)]
        public async Task<IActionResult> UpdateCategoriesOfAnArticle(Guid id, [FromBody] List<CategoryRelationRequestModel> relationModels)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;

                // This builds the same relations and calls the same SaveAsync as the POST action,
                // so both verbs behave alike here.
                var categories = await _relationRepository.SaveAsync(appId, relationModels.Select(x => new ArticleObjectRelation
                {
                    CategoryId = x.CategoryId,
                    ArticleId = id,
                    IsMainCategory = x.IsMainCategory,
                    Order = x.Order
                }));
                return categories;
            });
            return result;
        }
    }
}
