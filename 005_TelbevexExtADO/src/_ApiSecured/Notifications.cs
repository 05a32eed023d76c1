/*
 * Sends one email to several recipients through SendGrid. An empty or null recipient list returns
 * without sending. When callInfo is given, each recipient and the message text are logged before
 * sending, and the response is logged only when it is 400 Bad Request.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using Microsoft.Azure.NotificationHubs;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Admin;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using SendGrid;
using SendGrid.Helpers.Mail;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO._ApiSecured
{
    public static class Notifications
    {
        public static async Task SendNotificationAsync(TrafficRouterCallInfo callInfo, EmailAddress emailFrom, List<EmailAddress> emailTos, string subject, string messagePlainText, string messageHTML)
        {
            if (emailTos == null || emailTos.Count == 0)
            {
                return;
            }
            var client = new SendGridClient("SENDGRID_API_KEY");
            SendGridMessage msg = null;
            if (callInfo != null)
            {
                // One log line per recipient, each including the subject and the plain-text body.
                foreach (EmailAddress ea in emailTos)
                {
                    callInfo.msgs.Add($"Sending email to name: {ea.Name} - email: {ea.Email} - subject: {subject}, messagePlainText: {messagePlainText}");
                }
            }
            // Builds one message addressed to all recipients at once rather than one message per
            // recipient.
            msg = MailHelper.CreateSingleEmailToMultipleRecipients(emailFrom, emailTos, subject, messagePlainText, messageHTML);

            // Click tracking is turned off so that SendGrid sends links as written instead of
            // rewriting them.
            msg.SetClickTracking(false, false);

            Response response = await client.SendEmailAsync(msg);
            // Only Bad Request is logged. Other failure statuses pass without any record.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                if (callInfo != null)
                {
                    callInfo.msgs.Add($"{response.StatusCode} - {response.Headers.ToString()} - {response.Body.ToString()}");
                }
                msg = null;
            }
        }
    }
}
