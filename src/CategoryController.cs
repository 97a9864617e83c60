/*
 * Exposes HTTP endpoints under the categories route prefix that list and save the article links of
 * one category. Each action runs inside the inherited ExecuteFunction wrapper, which supplies the
 * calling user and an optional application id. The two read actions build the same paged query
 * from the query string. They differ only in whether ICategoryService.GetArticlesByCategoryAsync
 * is given a category Guid or a category code. The POST and PUT actions turn the body into
 * ArticleObjectRelation records for IArticleObjectRelationRepository.SaveAsync.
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
    /// CategoryController to manage the articles of a category
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/categories")]
    [ApiController]
    public class CategoryController : ApiControllerBase
    {
        private readonly ICategoryService _categoryService;
        private readonly IArticleObjectRelationRepository _relationRepository;

        /// <summary>
        /// httpRequestHelper and logger go to ApiControllerBase; only the repository and the
        /// category service are stored for the actions.
        /// </summary>
        public CategoryController(
            IArticleObjectRelationRepository relationRepository
            , ICategoryService categoryService
            , IHttpRequestHelper httpRequestHelper, ILogger<CategoryController> logger) : base(httpRequestHelper, logger)
        {
            _categoryService = categoryService;
            _relationRepository = relationRepository;
        }

        /// <summary>
        /// Get all articles of a category
        /// </summary>
        [HttpGet("{id}/articles")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleBaseModel>), 200)]
        public async Task<IActionResult> GetAllArticlesOfACategory(Guid id
            , [FromQuery] int page = 1
            , [FromQuery] int size = 20
            , [FromQuery] string sort = ""
            , [FromQuery] string filter = "{ }")
        {
            // The relative template is combined with the controller prefix, giving
            // /v1/categories/{id}/articles.
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                // An explicit application id takes priority over the user's own. For example, when
                // applicationId is null and the user's ApplicationId is B, B is used.
                var appId = applicationId ?? user.ApplicationId;

                // The default "{ }" filter gives a model with default property values. Invalid
                // JSON throws during deserialization, before the service is called.
                var queryModel = JsonConvert.DeserializeObject<ArticleRelationQueryModel>(filter);
                // These assignments run after deserialization, so a page or size inside filter is
                // replaced. For example, filter {"CurrentPage":5} with page=1 still queries page
                // 1.
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.ApplicationId = appId;

                // The Guid overload of GetArticlesByCategoryAsync is used here. The application id
                // is passed both as an argument and inside queryModel.
                var articles = await _categoryService.GetArticlesByCategoryAsync(appId, id, queryModel);
                return articles;
            });

            return result;
        }

        /// <summary>
        /// Get all articles of a category
        /// </summary>
        [HttpGet("by-code/{code}/articles")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleBaseModel>), 200)]
        public async Task<IActionResult> GetAllArticlesOfACategoryCode(string code
            , [FromQuery] int page = 1
            , [FromQuery] int size = 20
            , [FromQuery] string sort = ""
            , [FromQuery] string filter = "{ }")
        {
            // The literal by-code segment makes this path three segments long, so it does not
            // compete with the two-segment {id}/articles route.
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;

                var queryModel = JsonConvert.DeserializeObject<ArticleRelationQueryModel>(filter);
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.ApplicationId = appId;

                // The string overload is used, so the lookup goes by category code instead of id.
                // Paging and filtering are handled exactly as in the Guid action.
                var articles = await _categoryService.GetArticlesByCategoryAsync(appId, code, queryModel);
                return articles;
            });

            return result;
        }

        /// <summary>
        /// Add list of articles of a category
        /// </summary>
        /// <param name="id">Category id</param>
        /// <param name="relationModels">list of relations value, order with category and indicator main</param>
        [HttpPost("{id}/articles")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleObjectRelation>), 200)]
        public async Task<IActionResult> AddArticlesOfACategory(Guid id, [FromBody] List<ArticleRelationRequestModel> relationModels)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;

                // CategoryId always comes from the route, and each body entry supplies only the
                // article, main flag and order. Select is lazy, so the relations are created while
                // SaveAsync enumerates them. A null body makes Select throw ArgumentNullException.
                var articles = await _relationRepository.SaveAsync(appId, relationModels.Select(x => new ArticleObjectRelation
                {
                    CategoryId = id,
                    ArticleId = x.ArticleId,
                    IsMainCategory = x.IsMainCategory,
                    Order = x.Order
                }));
                return articles;
            });
            return result;
        }

        /// <summary>
        /// Update (only save) list of articles of a category
        /// </summary>
        /// <param name="id">Category id</param>
        /// <param name="relationModels">list of relations value, order with category and indicator main</param>
        [HttpPut("{id}/articles")]
        [ProducesResponseType(typeof(ResponsePagination<ArticleObjectRelation>), 200)]
        public async Task<IActionResult> UpdateArticlesOfACategory(Guid id, [FromBody] List<ArticleRelationRequestModel> relationModels)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var appId = applicationId ?? user.ApplicationId;

                // This maps the body the same way as the POST action and calls the same SaveAsync,
                // so PUT here only saves the given relations.
                var articles = await _relationRepository.SaveAsync(appId, relationModels.Select(x => new ArticleObjectRelation
                {
                    CategoryId = id,
                    ArticleId = x.ArticleId,
                    IsMainCategory = x.IsMainCategory,
                    Order = x.Order
                }));
                return articles;
            });
            return result;
        }
    }
}
