/*
 * Sends an Identity message through an HTTP email API by copying its subject, body and destination
 * into a JSON request, posting it with Basic authentication and reporting whether the API answered
 * with a success status.
 */
using Microsoft.AspNet.Identity;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WelveRio
{
    public class EmailService
    {
        public async Task<bool> SendEmailAsync(IdentityMessage message)
        {
            using (var client = new HttpClient())
            {
                var uri = new Uri(Properties.Settings.Default.EmailApiUrl);
                // The Basic credential is the "name:password" text turned into ASCII bytes and
                // then Base64-encoded.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes($"<USERNAME>:<PASSWORD>")));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                Models.DataControllerModels.SendEmailBindingModel model = new Models.DataControllerModels.SendEmailBindingModel();
                model.Subject = message.Subject;
                model.Body = message.Body;
                model.FromEmailName = "Quick Query Web App";
                model.IsHtml = true;
                model.MailConfigPrefix = "EQQ";
                model.ToEmailAddress = message.Destination;
                // The destination address also serves as the recipient's display name.
                model.ToEmailName = message.Destination;
                var inputJson = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                var content = new StringContent(inputJson, Encoding.UTF8, "application/json");
                // StringContent sets Content-Type with a charset=utf-8 parameter, so it is
                // replaced here with plain application/json.
                content.Headers.Remove("Content-Type");
                content.Headers.Add("Content-Type", "application/json");
                var response = await client.PostAsync(uri, content);
                // Non-success status codes give false, while network failures throw from PostAsync
                // and are not caught here.
                return response.IsSuccessStatusCode;
            }
        }
    }
}
