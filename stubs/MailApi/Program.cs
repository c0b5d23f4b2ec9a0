// Stand-in for the mail web API (https://utils.example/AcmeUtilsAPI/api/Email/SendEmail) that WelveRio's EmailService posts to:
// takes each SendEmailBindingModel as JSON and keeps it as a file instead of sending it.
//   mono MailApi.exe [port] [folder]    defaults: $EQQ_MAILAPI_PORT or 8025, $EQQ_MAIL_DIR or /tmp/eqq-mail
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MailApi
{
    public static class Program
    {
        private const string SendEmailPath = "/AcmeUtilsAPI/api/Email/SendEmail";
        private static int count;

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("EQQ_MAILAPI_PORT") ?? "8025";
            var folder = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("EQQ_MAIL_DIR") ?? "/tmp/eqq-mail";
            Directory.CreateDirectory(folder);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("mail API on http://127.0.0.1:{0}{1}, mails kept in {2}", port, SendEmailPath, folder);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, folder));
            }
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            var request = context.Request;
            int status;
            object reply;
            if (request.Url.AbsolutePath != SendEmailPath)
                (status, reply) = (404, new { Success = false, Message = "Not found." });
            else if (request.HttpMethod != "POST")
                (status, reply) = (405, new { Success = false, Message = "Use POST." });
            else
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var mail = ReadMail(body);
                if (mail == null)
                    (status, reply) = (400, new { Success = false, Message = "Expected the mail as a JSON object with a ToEmailAddress." });
                else
                {
                    var name = string.Format("{0:yyyyMMdd-HHmmss-fff}-{1}", DateTime.UtcNow, Interlocked.Increment(ref count));
                    mail["ReceivedUtc"] = DateTime.UtcNow;
                    File.WriteAllText(Path.Combine(folder, name + ".json"), mail.ToString(Formatting.Indented));
                    Console.WriteLine("{0}: to {1}: {2}", name, mail["ToEmailAddress"], mail["Subject"]);
                    (status, reply) = (200, new { Success = true, Id = name });
                }
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The mail as a JSON object with a recipient (a non-empty ToEmailAddress string); else null.
        private static JObject ReadMail(string body)
        {
            JObject mail;
            try { mail = JObject.Parse(body); }
            catch (JsonException) { return null; }
            var to = mail["ToEmailAddress"];
            return to != null && to.Type == JTokenType.String && !string.IsNullOrWhiteSpace((string)to) ? mail : null;
        }
    }
}
