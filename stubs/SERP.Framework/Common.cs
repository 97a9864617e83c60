// Replacement for the maker's framework (no registry serves it): only the members this service uses.
using System;
using System.Collections.Generic;

namespace SERP.Framework.Common
{
    public class RequestUser
    {
        public Guid ApplicationId { get; set; }
    }

    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; }
        public int Page { get; set; }
        public int Size { get; set; }
        public int TotalElements { get; set; }
        public int TotalPages { get; set; }
    }
}
