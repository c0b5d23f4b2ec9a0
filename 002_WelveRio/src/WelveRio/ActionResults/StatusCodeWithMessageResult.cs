using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace WelveRio.ActionResults
{
    /// <summary>
    /// A modified version of System.Web.Http.StatusCodeResult able to take a response message.
    /// </summary>
    public class StatusCodeWithMessageResult : IHttpActionResult
    {
        /// <param name="statusCode">HTTP status code.</param>
        /// <param name="request">Original request message.</param>
        /// <param name="message">A response message.</param>
        public StatusCodeWithMessageResult(HttpStatusCode statusCode, 
            HttpRequestMessage request,
            string message)
        {
            // ExecuteAsync needs Request to build the error response, so a null fails here at
            // construction rather than later when the result runs.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            StatusCode = statusCode;
            Request = request;
            Message = message;
        }

        /// <summary>
        /// The HTTP status code for the response message.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        public HttpRequestMessage Request { get; private set; }

        /// <summary>
        /// StatusCode and Request are private set, but Message has a public setter, so it can still
        /// change until ExecuteAsync runs.
        /// </summary>
        public string Message { get; set; }

        /// <inheritdoc/>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Request.CreateErrorResponse(StatusCode, Message));
        }
    }
}
