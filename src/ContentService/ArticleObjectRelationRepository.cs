/*
 * Reads and writes the links between articles and categories, each keyed by application, article
 * and category. The read filters by application and article and orders by the link's Order. It
 * then hands off to ToPaginationAsync, which can replace that order with queryModel.Sort and cuts
 * out one page. The save looks up every incoming link by its full key, then adds it or updates it.
 * All changes are committed by one SaveChangesAsync at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SERP.ContentService.Entities;
using SERP.ContentService.Models;
using SERP.Framework.Common;

namespace SERP.ContentService.Business
{
    public interface IArticleObjectRelationRepository
    {
        Task<Pagination<ArticleObjectRelation>> GetCategoriesByArticleAsync(Guid applicationId, Guid articleId, ArticleRelationQueryModel queryModel);
        Task<List<ArticleObjectRelation>> SaveAsync(Guid applicationId, IEnumerable<ArticleObjectRelation> relations);
    }

    public class ArticleObjectRelationRepository : IArticleObjectRelationRepository
    {
        private readonly ContentDbContext _context;

        public ArticleObjectRelationRepository(ContentDbContext context)
        {
            _context = context;
        }

        public Task<Pagination<ArticleObjectRelation>> GetCategoriesByArticleAsync(Guid applicationId, Guid articleId, ArticleRelationQueryModel queryModel)
        {
            return _context.ArticleObjectRelations
                .Where(x => x.ApplicationId == applicationId && x.ArticleId == articleId)
                .OrderBy(x => x.Order)
                .ToPaginationAsync(queryModel);
        }

        /// <summary>
        /// Adds the new links and updates IsMainCategory and Order of those that exist; links missing from the list stay.
        /// </summary>
        public async Task<List<ArticleObjectRelation>> SaveAsync(Guid applicationId, IEnumerable<ArticleObjectRelation> relations)
        {
            var saved = new List<ArticleObjectRelation>();
            foreach (var relation in relations)
            {
                // The key values must follow the key order set in ContentDbContext: application,
                // article, category. FindAsync also looks at entities already tracked, including
                // ones added earlier in this loop, so a pair repeated in the list updates the
                // first copy instead of being added twice.
                var existing = await _context.ArticleObjectRelations.FindAsync(applicationId, relation.ArticleId, relation.CategoryId);
                if (existing == null)
                {
                    // The caller's ApplicationId is overwritten, so a new link always belongs to
                    // the application passed in.
                    relation.ApplicationId = applicationId;
                    _context.ArticleObjectRelations.Add(existing = relation);
                }
                else
                {
                    existing.IsMainCategory = relation.IsMainCategory;
                    existing.Order = relation.Order;
                }
                saved.Add(existing);
            }
            // Nothing is written before this single call, so the whole list is stored in one save.
            await _context.SaveChangesAsync();
            return saved;
        }
    }
}
