/*
 * Drives the site's Web API pipeline in memory: each request builds a new HttpConfiguration,
 * registers it with WebApiConfig.Register and sends through an HttpServer via HttpClient, with no
 * network listener. PostParse base64-encodes a script into a JSON body, posts it to the parse
 * endpoint and hands back both the parsed JSON reply and the status code. The tests check the
 * parsed function details, a 401 for an unreadable bearer token, and a 400 with a message for an
 * unknown database type.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelveRio.Tests
{
    // The parse job as the site runs it: WebApiConfig.Register's pipeline, POST api/v1/TestParser/ParseFunction.
    public class TestParserJobTests
    {
        /// <summary>
        /// Blocks on .Result; the reply body must be JSON or JObject.Parse throws.
        /// </summary>
        private static JObject PostParse(string databaseType, string script, out HttpStatusCode status)
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            var server = new HttpServer(config); // not disposed: that disposes the site's container, which WebApiConfig.Register resolves from
            // Passing false keeps the server alive when the client is disposed.
            using (var client = new HttpClient(server, false))
            {
                // The script travels as base64 of its UTF-8 bytes in the Data field.
                var body = new JObject { ["DatabaseType"] = databaseType, ["Data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(script)) };
                var response = client.PostAsync("http://localhost/api/v1/TestParser/ParseFunction",
                    new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
                status = response.StatusCode;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ParseFunction_PostgreSqlScript_AnswersNameArgumentsAndValidity()
        {
            var result = PostParse("PostgreSQL",
                "CREATE OR REPLACE FUNCTION public.fqq_net_price(price numeric(10,2), discount integer DEFAULT 0)\n" +
                "RETURNS numeric LANGUAGE plpgsql AS $$ BEGIN RETURN price - price * discount / 100; END; $$;",
                out var status);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)result["isValid"]);
            Assert.Equal("fqq_net_price", (string)result["functionName"]);
            // The signature keeps each parameter name, prefixed with a colon, and drops the types
            // and the DEFAULT clause.
            Assert.Equal("fqq_net_price(:price, :discount)", (string)result["signature"]);
            Assert.Equal(2, (int)result["parameterCount"]);
            // The physical type keeps "(10,2)" whole, so the comma inside the parentheses must not
            // split the parameter list.
            Assert.Equal("numeric(10,2)", (string)result["parameters"][0]["physicalType"]);
        }

        [Fact]
        public void Request_WithUnreadableBearerToken_IsUnauthorized()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            var server = new HttpServer(config); // not disposed: that disposes the site's container, which WebApiConfig.Register resolves from
            using (var client = new HttpClient(server, false))
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/v1/TestParser/Health");
                // "forged.token" cannot be read as a bearer token, so the pipeline answers 401
                // instead of running Health.
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "forged.token");

                Assert.Equal(HttpStatusCode.Unauthorized, client.SendAsync(request).Result.StatusCode);
            }
        }

        [Fact]
        public void ParseFunction_UnknownDatabaseType_IsBadRequest()
        {
            // "Oracle" is not an accepted DatabaseType, so the reply is a 400 whose body carries a
            // message field.
            var result = PostParse("Oracle", "CREATE FUNCTION fQQX(a INT) RETURNS INT", out var status);

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Invalid DatabaseType", (string)result["message"]);
        }
    }
}
