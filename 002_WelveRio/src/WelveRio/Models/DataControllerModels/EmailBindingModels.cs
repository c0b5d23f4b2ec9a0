/*
 * Request shape for sending one email. It carries the sender name, a single recipient address and
 * name, the subject and body, an IsHtml flag and a MailConfigPrefix string. Files go along as
 * Attachment entries, each holding Base64 text with its content type and file name.
 */
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class EmailBindingModels
    {
    }

    /// <summary>
    /// Model for send email configuration
    /// </summary>
    public class SendEmailBindingModel
    {
        public string FromEmailName { get; set; }
        public string ToEmailAddress { get; set; }
        public string ToEmailName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Attachment here resolves to the class declared below in this namespace, since no mail
        /// namespace with a type of that name is imported.
        /// </summary>
        public List<Attachment> Attachments { get; set; }

        public bool IsHtml { get; set; }

        public string MailConfigPrefix { get; set; }
    }

    public class Attachment
    {
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public string ContentBase64 { get; set; }
    }
}
