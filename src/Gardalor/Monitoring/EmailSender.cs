/*
 * Sends alert mail through one SMTP client that is created with a fixed host, port and
 * credentials. Callers set From and ToList before calling SendMail. SendMail builds a UTF-8
 * message with a localized subject prefix and tries to send it over SSL. It retries once without
 * SSL only under the condition explained in the catch block. Errors raised while sending are
 * reported through ErrorReporter and are not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Mail;
using Localization;
using Strings = Localization.Strings;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Класс для отправки писем по электронной почте.
    /// </summary>
    public class EmailSender
    {
        #region Внутренние поля

        private SmtpClient _smtp;
        private List<string> _toList = new List<string>();

        #endregion

        #region Свойства

        public string From { get; set; }
        public List<string> ToList 
        { 
            get { return _toList;} 
            set
            {
                _toList = value;
            }
        }
        #endregion

        public EmailSender(string smtpHost, int port, string userName, string password)
        {
            // The credentials are attached once here and reused by every SendMail call on this
            // instance.
            _smtp = new SmtpClient(smtpHost, port) { Credentials = new NetworkCredential(userName, password) };
        }

        /// <summary>
        /// Послать сообщение по эл. почте.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="subject">Заголовок сообщения</param>
        public void SendMail(string message, string subject)
        {
            MailMessage mailMessage = new MailMessage();

            // From must be set before SendMail is called. MailAddress throws on a null or
            // malformed address, and because this runs outside the try block, that error reaches
            // the caller.
            mailMessage.From = new MailAddress(this.From);
            // With an empty ToList, Send fails with a non-SMTP exception, which the catch reports
            // without trying the plain retry.
            foreach (string to in this._toList)
            {
                mailMessage.To.Add(new MailAddress(to));
            }
            mailMessage.Subject = Strings.McMonitorAgent.MailSubject + " " + subject;

            mailMessage.Body = message;
            mailMessage.BodyEncoding = System.Text.Encoding.UTF8;

            try
            {
                // The lock keeps the EnableSsl change and the send together, so concurrent calls
                // on one sender cannot interleave them.
                lock (_smtp)
                {
                    // EnableSsl is set again on every call because an earlier fallback may have
                    // left it false.
                    _smtp.EnableSsl = true;
                    _smtp.Send(mailMessage);
                }
            }
            catch (Exception sslException)
            {
                // Only a server that offers no encryption (it refuses STARTTLS) gets the message without it; after any
                // other failure (certificate, network, login) the message and the credentials are not resent in clear.
                var smtpException = sslException as SmtpException;
                if (smtpException == null || smtpException.InnerException != null || smtpException.StatusCode != SmtpStatusCode.GeneralFailure)
                {
                    ErrorReporter.ReportException(sslException, "(SSL) Ошибка при отправке сообщения по электронной почте");
                    return;
                }
                try
                {
                    lock (_smtp)
                    {
                        _smtp.EnableSsl = false;
                        _smtp.Send(mailMessage);
                    }
                }
                catch (Exception e)
                {

                    // Both errors are reported, so the first SSL failure stays visible next to the
                    // plain-text failure.
                    ErrorReporter.ReportException(e, "(no SSL) Ошибка при отправке сообщения по электронной почте");
                    ErrorReporter.ReportException(sslException, "(SSL) Ошибка при отправке сообщения по электронной почте");
                }
            }
        }
    }
}
