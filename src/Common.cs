/*
 * Shared helpers for reading appSettings values and sending mail over SMTP. A missing appSettings
 * key comes back as an empty string. The three SendEmail overloads all end in the list-based one,
 * which builds the message, adds the attachments, sets credentials from the sender address and
 * sends.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace SesameIntegrator
{
    internal class Common
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Common));

        /// <summary>
        /// AppSettings yields null for an absent key. Coalescing to empty lets callers such as
        /// int.TryParse or string concatenation run without null checks, but a missing key then
        /// looks the same as a key set to an empty value.
        /// </summary>
        public static string GetAppKey(string key)
        {
            string ret = ConfigurationManager.AppSettings[key];
            return ret ?? string.Empty;
        }

        public static void SendEmail(string email, string subject, string body, string fromAddress, string smtpAddress)
        {
            List<Attachment> attach = null;
            SendEmail(email, subject, body, fromAddress, smtpAddress, attach);
        }
        /// <summary>
        /// Wraps a single attachment in a list that stays empty when it is null, so the final
        /// overload always gets zero or one item.
        /// </summary>
        public static void SendEmail(string email, string subject, string body, string fromAddress, string smtpAddress, Attachment attach)
        {
            List<Attachment> lstAttach = new List<Attachment>();
            if (attach != null)
            {
                lstAttach.Add(attach);
            }

            SendEmail(email, subject, body, fromAddress, smtpAddress, lstAttach);
        }
        public static void SendEmail(string email, string subject, string body, string fromAddress, string smtpAddress, List<Attachment> lstAttach)
        {
            using MailMessage mailMsg = new MailMessage(fromAddress, email);
            string attachDetail = string.Empty;
            if (lstAttach != null)
            {
                foreach (Attachment attach in lstAttach)
                {
                    mailMsg.Attachments.Add(attach);
                    attachDetail += "with attachment: " + attach.Name + ", ";
                }
                if (attachDetail.Length > 0)
                {
                    attachDetail = attachDetail.Remove(attachDetail.Length - 2);
                }
            }
            mailMsg.Subject = subject;
            mailMsg.Body = body;

            using SmtpClient smtpClient = new SmtpClient(smtpAddress);
            smtpClient.Credentials = new NetworkCredential(fromAddress, "<smtp-password>");
            // Send blocks until the server accepts or rejects the message, and any failure reaches
            // the caller as an exception.
            smtpClient.Send(mailMsg);
        }
    }
}
