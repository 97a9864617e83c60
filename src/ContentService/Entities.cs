using System;

namespace SERP.ContentService.Entities
{
    public class ArticleObjectRelation
    {
        public Guid ApplicationId { get; set; }
        public Guid ArticleId { get; set; }
        public Guid CategoryId { get; set; }
        public bool IsMainCategory { get; set; }
        public int Order { get; set; }
    }

    /// <summary>Written by the rest of the content service; only read here.</summary>
    public class Article
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>Written by the rest of the content service; only read here.</summary>
    public class Category
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
    }
}
