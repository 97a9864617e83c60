// Replacement for the maker's framework (no registry serves it): the response envelope.
using SERP.Framework.Common;

namespace SERP.Framework.ApiUtils.Responses
{
    public class Response<T>
    {
        public Response(int code, string message, T data)
        {
            Code = code;
            Message = message;
            Data = data;
        }

        public int Code { get; }
        public string Message { get; }
        public T Data { get; }
    }

    public class ResponsePagination<T> : Response<Pagination<T>>
    {
        public ResponsePagination(int code, string message, Pagination<T> data) : base(code, message, data)
        {
        }
    }
}
