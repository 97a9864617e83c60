/*
 * Lists the articles linked to one category within one application, with the category given either
 * by id or by code. Both overloads build a query over link rows and pass it to GetArticlesAsync.
 * That method orders by the link's Order, joins to Articles for id and title, and pages the result
 * through ToPaginationAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SERP.ContentService.Entities;
using SERP.ContentService.Models;
using SERP.Framework.Common;

namespace SERP.ContentService.Business
{
    public interface ICategoryService
    {
        Task<Pagination<ArticleBaseModel>> GetArticlesByCategoryAsync(Guid applicationId, Guid categoryId, ArticleRelationQueryModel queryModel);
        Task<Pagination<ArticleBaseModel>> GetArticlesByCategoryAsync(Guid applicationId, string code, ArticleRelationQueryModel queryModel);
    }

    public class CategoryService : ICategoryService
    {
        private readonly ContentDbContext _context;

        public CategoryService(ContentDbContext context)
        {
            _context = context;
        }

        public Task<Pagination<ArticleBaseModel>> GetArticlesByCategoryAsync(Guid applicationId, Guid categoryId, ArticleRelationQueryModel queryModel)
        {
            return GetArticlesAsync(_context.ArticleObjectRelations.Where(x => x.ApplicationId == applicationId && x.CategoryId == categoryId), queryModel);
        }

        public Task<Pagination<ArticleBaseModel>> GetArticlesByCategoryAsync(Guid applicationId, string code, ArticleRelationQueryModel queryModel)
        {
            // Category has no application column, so if several categories share the code, links
            // to any of them are listed.
            return GetArticlesAsync(_context.ArticleObjectRelations.Where(x => x.ApplicationId == applicationId
                && _context.Categories.Any(c => c.Id == x.CategoryId && c.Code == code)), queryModel);
        }

        private Task<Pagination<ArticleBaseModel>> GetArticlesAsync(IQueryable<ArticleObjectRelation> relations, ArticleRelationQueryModel queryModel)
        {
            // The inner join drops links whose article has no row, so they are not counted in
            // TotalElements either. A Sort in queryModel names a property of ArticleBaseModel (Id
            // or Title) and replaces the Order ordering.
            return relations
                .OrderBy(x => x.Order)
                .Join(_context.Articles, x => x.ArticleId, a => a.Id, (x, a) => new ArticleBaseModel { Id = a.Id, Title = a.Title })
                .ToPaginationAsync(queryModel);
        }
    }
}
