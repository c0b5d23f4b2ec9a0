using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace WelveRio.Helpers
{
    // Saves each request to the application log (method, address and the status answered) and buffers its body,
    // so that the body stays readable after the action has read it (error logging reads it again).
    public class SaveRequestHandler : DelegatingHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SaveRequestHandler));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content != null)
            {
                await request.Content.LoadIntoBufferAsync();
            }

            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            log.Info($"{request.Method} {request.RequestUri} -> {(int)response.StatusCode}");
            return response;
        }
    }
}
