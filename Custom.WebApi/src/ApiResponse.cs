using System.Net;

namespace Custom.WebApi
{
    public enum Status
    {
        Success,
        HttpError,
        ApiError
    }

    public class HttpResponse
    {
        public Status Status { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }

    public class Error
    {
        public int code;
        public string message;
    }

    /// <summary>
    ///     Base of every response: the outcome of the HTTP request and the API's error part.
    /// </summary>
    public class ApiResponse
    {
        public HttpResponse response = new HttpResponse();
        public Error error = new Error();
    }

    public class ApiHandler
    {
        /// <summary>
        ///     Request timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 60000;
    }
}
