/*
 * Paging and sort input for the list endpoints, request bodies for saving links, and the
 * id-and-title shape returned for articles.
 */
using System;

namespace SERP.ContentService.Models
{
    public class ArticleRelationQueryModel
    {
        /// <summary>A property of the listed item, "-" in front for descending; empty: the links' Order</summary>
        public string Sort { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// One-based: Paging skips (CurrentPage - 1) * PageSize rows, so page 1 starts at the first
        /// row.
        /// </summary>
        public int CurrentPage { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public class CategoryRelationRequestModel
    {
        public Guid CategoryId { get; set; }
        public bool IsMainCategory { get; set; }
        public int Order { get; set; }
    }

    public class ArticleRelationRequestModel
    {
        public Guid ArticleId { get; set; }
        public bool IsMainCategory { get; set; }
        public int Order { get; set; }
    }

    public class ArticleBaseModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
    }
}
