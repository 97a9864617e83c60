/*
 * The EF Core context over links, articles and categories, used by the repository, the category
 * service and the tests.
 */
using Microsoft.EntityFrameworkCore;
using SERP.ContentService.Entities;

namespace SERP.ContentService.Business
{
    public class ContentDbContext : DbContext
    {
        public ContentDbContext(DbContextOptions<ContentDbContext> options) : base(options)
        {
        }

        public DbSet<ArticleObjectRelation> ArticleObjectRelations { get; set; }
        public DbSet<Article> Articles { get; set; }
        public DbSet<Category> Categories { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The composite key allows one link per application, article and category. Its order
            // is the order FindAsync expects key values in.
            modelBuilder.Entity<ArticleObjectRelation>().HasKey(x => new { x.ApplicationId, x.ArticleId, x.CategoryId });
        }
    }
}
