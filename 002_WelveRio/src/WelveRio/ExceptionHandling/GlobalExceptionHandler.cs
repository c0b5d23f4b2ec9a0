/*
 * Handle writes one log4net error entry and then sets context.Result. The client receives that
 * result instead of the default error response.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;
using log4net;

namespace WelveRio.ExceptionHandling
{
    // Last stop for exceptions no action caught: logs the exception and answers 500 with its message.
    public class GlobalExceptionHandler : ExceptionHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GlobalExceptionHandler));

        public override void Handle(ExceptionHandlerContext context)
        {
            log.Error("Unhandled exception for " + context.Request?.Method + " " + context.Request?.RequestUri, context.Exception);
            // The body is an object with a single Message property, so JSON gives
            // {"Message":"..."}.
            context.Result = new ResponseMessageResult(
                context.Request.CreateResponse(HttpStatusCode.InternalServerError, new { Message = context.Exception.Message }));
        }
    }
}
