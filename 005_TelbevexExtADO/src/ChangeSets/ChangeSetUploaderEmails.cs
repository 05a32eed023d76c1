/*
 * Builds and sends one notification email summarising the efforts held by a ChangeSetUploader. Go
 * picks the team, or else the project, as the settings source, loads its included attributes and
 * footer into parentEmailSettings, and turns each "address|name" entry from the constructor's list
 * into a recipient. It then calls GetEmailContent and sends the result through the notification
 * service. GetEmailContent assembles header rows, per-effort rows and footers, with each section
 * returning a pair of HTML and plain text so both bodies stay in step. Most values are read
 * through csu, so the uploader must be fully populated before Go runs.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.ChangeSetManagement;
using Telbevex.Ext.ADO.Extensions;
using SendGrid.Helpers.Mail;

namespace Telbevex.Ext.ADO.ChangeSets {

    /// <summary> This class has a list of results from a csu (ChangeSetUploader) </summary>
    public class ChangeSetUploaderEmails {

        /// <summary>
        /// Double quote used to wrap href values in the built HTML.
        /// </summary>
        public const string dq = "\"";
        const string mailto = "mailto:";

        #region "Properties"

        /// <summary>
        /// These properties read straight through to the uploader, so they reflect its state at the
        /// moment the email is built.
        /// </summary>
        public ClientAssetProjectTeamUser captu => csu.captu;
        public Project projTelbevex => csu.projTelbevex;
        public Team teamAE => csu.teamAE;
        public string ude_userComments => csu.ude_userComments;
        public User user => csu.user;
        public List<ActivityStateForAppScope> customStates => csu.customStates;
        ChangeSetUploader csu { get; set; }
        private List<string> Emails { get; set; }
        private string EmailSubject { get; set; }
        /// <summary>
        /// Filled in by Go; the content builders read it, so they must not run before Go.
        /// </summary>
        public ParentEmailSettings parentEmailSettings { get; protected set; }

        #endregion

        #region "Constructor"
        /// <summary>
        /// Only stores references; no work happens until Go.
        /// </summary>
        public ChangeSetUploaderEmails(ChangeSetUploader csu,
                                       List<string> emails,
                                       string emailSubject) {

            this.csu                 = csu;
            Emails       = emails;
            EmailSubject = emailSubject;

        }
        #endregion

        /// <summary>
        /// Produces a distribution list row only when there are at least two recipients; with null,
        /// zero or one recipient both strings are empty. Addresses and names are HTML-encoded in
        /// the links, and the text form is "name mailto:address".
        /// </summary>
        private Tuple<string,string> GetEmailSection_DistributionList_Row(List<EmailAddress> emailTos) {

            string contentHTML = "";
            string contentText = "";
            if (emailTos != null) {
                if (emailTos.Count > 1) {
                    List<string> toList = new List<string>();
                    List<string> toList1 = new List<string>();
                    foreach (EmailAddress emailTo in emailTos) {
                        toList.Add($"<a href={dq}{mailto}{WebUtility.HtmlEncode(emailTo.Email)}{dq}>{WebUtility.HtmlEncode(emailTo.Name)}</a>");
                        toList1.Add(emailTo.Name + " mailto:" + emailTo.Email);
                    }
                    contentHTML = $"<tr><td>Distribution List:</td><td>" + String.Join(", ", toList) + "</td></tr>";
                    contentText = "Distribution List: " + String.Join(", ", toList1) ;

                }
            }
            return new Tuple<string,string>(contentHTML, contentText);

        }
        /// <summary>
        /// Returns empty strings when the effort has no DAD object; the text form begins with a
        /// comma and a line break.
        /// </summary>
        private Tuple<string,string> GetEmailSection_ExternalRefs_Row(effort eff) {

            string contentHTML = "";
            string contentText = "";
            if (eff.xo != null) {

                contentHTML = $"<tr><td>DAD Reference:</td><td><a href={dq}{GetDataSourceLink(eff.xo.id, eff.xo.E)}{dq}>{WebUtility.HtmlEncode(eff.xo.D)}</a></td></tr>";
                contentText = $",\r\nDAD Reference: {GetDataSourceLink(eff.xo.id, eff.xo.E)} - {eff.xo.D}";
            }
            return new Tuple<string,string>(contentHTML, contentText);

        }

        /// <summary>
        /// Fixed logo and unsubscribe footer, identical for every email.
        /// </summary>
        public static Tuple<string,string> GetEmailSection_LogoUnsubscribe() {

            string logoImage = "<a href=\"http://www.notifier.example\"><img class=\"max-width\" border=\"0\" style=\"display:block; color:#000000; text-decoration:none; font-family:Helvetica, arial, sans-serif; font-size:16px;\" width=\"187\" alt=\"\" data-proportionally-constrained=\"true\" data-responsive=\"false\" src=\"http://cdn.mcauto-images-production.sendgrid.net/YOUR_ACCOUNT_ID/YOUR_IMAGE_ID/280x60.png\" height=\"40\"></a>";

            string contentHTML = $"<p class=\"darkgray\">{logoImage}<br><i>This email is for notification purposes only. Please do not reply.</i><br><small>To remove yourself from these notifications please contact your Team Leader or forward this email to <a href={dq}{mailto}unsubscribe@notifier.example{dq}>unsubscribe</a>.</small></p>";
            string textVersion = "This email is for notification purposes only. Please do not reply. To remove yourself from these notifications please contact your Team Leader or forward this email to unsubscribe@notifier.example";
            return new Tuple<string,string>(contentHTML, textVersion);

        }

        /// <summary> Gets a HTML table containing a row linking to a team or project footer file </summary>
        private Tuple<string,string> GetEmailSection_TeamAttributes_Table(effort eff) {
            
            // Returns null, not empty strings, when the team or project includes no attributes;
            // the caller checks for null before appending.
            if (parentEmailSettings.IncludeAttributes == null ||
                parentEmailSettings.IncludeAttributes.Count == 0) {
                return null;
            }

            string contentHTML = "<table>";
            string contentText = "";
            DataAtt tmpDataAtt;
            string tmpDataVal = "";
            // When the change set has no data changes or the template is missing, the result is
            // just an empty table.
            if (eff.cs.DataChanges != null 
                && eff.rs != null 
                && eff.rs.Template != null
                && eff.rs.Template.TemplateAtts != null) {

                string debug = "start";
                try {
                    // Walks template attributes in template order, so rows follow the template
                    // rather than the settings list. An attribute is shown only if it is in the
                    // include list and the change set carries a value for it.
                    foreach (DataAtt template_da in eff.rs.Template.TemplateAtts) {
                        debug = "Processing " + template_da.ToDebugString();
                        DataAtt included_da = parentEmailSettings.IncludeAttributes.FirstOrDefault(q => q.id == template_da.id);
                        if (included_da != null) {
                            Tuple2_IntString data_val = eff.cs.DataChanges.FirstOrDefault(q => q.Item1 == included_da.id);
                            if (data_val != null) {
                                // The label comes from the first system attribute's record when
                                // that is non-empty, else from the template attribute's D; an
                                // empty SystemAtts list throws and is rewrapped below.
                                tmpDataAtt = template_da.SystemAtts[0];
                                string SystemAttValue;
                                if (tmpDataAtt.DataRec != null && tmpDataAtt.DataRec.vString().Length > 0) {
                                    SystemAttValue = tmpDataAtt.DataRec.vString();
                                } else {
                                    SystemAttValue = template_da.D;
                                }
                                // DateTime values are tick counts: a non-empty value other than
                                // "0" goes through long.Parse and is shown as a long date, while
                                // "0" and empty pass through unchanged. CheckBox shows Yes for "1"
                                // or "-1" and No otherwise.
                                switch (template_da.C) {
                                    case DataAtt.DataTypes.DateTime:
                                        tmpDataVal =  data_val.Item2;
                                        if (tmpDataVal != null) {
                                            if (tmpDataVal.Length > 0 && tmpDataVal != "0") {
                                                DateTime aa = new DateTime(long.Parse(tmpDataVal));
                                                tmpDataVal = aa.ToLongDateString();
                                            }
                                        }
                                        break;

                                    case DataAtt.DataTypes.CheckBox:
                                        if (data_val.Item2 == "1" || data_val.Item2 == "-1") {
                                            tmpDataVal = "Yes";
                                        } else {
                                            tmpDataVal = "No";
                                        }
                                        break;

                                    case DataAtt.DataTypes.Memo:
                                        tmpDataVal =  data_val.Item2;
                                        break;
                                    
                                    default:
                                        tmpDataVal = data_val.Item2;
                                        break;
                                }

                                contentHTML += $"<tr><td>{WebUtility.HtmlEncode(SystemAttValue)}:</td><td>{WebUtility.HtmlEncode(tmpDataVal)}</td></tr>";
                                // The text version labels each row with template_da.D, not the
                                // system attribute label used in the HTML.
                                contentText += $"{template_da.D}: {tmpDataVal} {Environment.NewLine}";
                            }
                        }
                    }
                } catch (Exception ex) {
                    // debug names the attribute being processed so the rethrown message identifies
                    // it; only the inner message is carried over.
                    throw new Exception("GetEmailSection_TeamAttributes" + debug + " " + ex.Message);
                }

            }

            contentHTML += "</table>";
            return new Tuple<string,string>(contentHTML, contentText);

        }


        /// <summary>
        /// The footer value goes into the HTML as is, so any markup in it is kept.
        /// </summary>
        public static Tuple<string,string> GetEmailSection_TeamFooter(string footerVal) {

            string contentText = "";
            string contentHTML = footerVal + " <br> ";
            contentText = footerVal + " " + Environment.NewLine;
            return new Tuple<string,string>(contentHTML, contentText);

        }

        /// <summary>
        /// Empty strings unless a team with a positive id is set on the uploader.
        /// </summary>
        private Tuple<string,string> GetEmailSection_TeamHeader_Row() {

            string contentHTML = "";
            string contentText = "";
            if (teamAE != null &&teamAE.id > 0) {
                contentHTML = contentHTML + "<tr><td>Team:</td><td>" + WebUtility.HtmlEncode(teamAE.D) + "</td></tr>";
                contentText = contentText + "Team: " + teamAE.D + " " + Environment.NewLine;
            }

            return new Tuple<string,string>(contentHTML, contentText);

        }
        /// <summary>
        /// Empty strings when the uploader has no comments or an empty comment.
        /// </summary>
        private Tuple<string,string> GetEmailSection_UserComments_Row() {

            string contentHTML = "";
            string contentText = "";
            
            if (ude_userComments != null && ude_userComments.Length > 0) {
                contentHTML = contentHTML + "<tr><td>Comments:</td><td>" + WebUtility.HtmlEncode(ude_userComments) + "</td></tr>";
                contentText = contentText + "Comments: " + ude_userComments + " " + Environment.NewLine;
            }
            return new Tuple<string,string>(contentHTML, contentText);

        }
        /// <summary>
        /// Reads the base link from the project's system attribute at index 5 and returns an empty
        /// string when that attribute or its record is missing.
        /// </summary>
        private async Task<string> GetDataSourceLink(int xo_id, int xo_e) {
            
            DataAtt da = projTelbevex.SystemAtts[5];
            if (da == null || da.DataRec == null) {
                return "";
            }            
            return DADLink.GetDADLink(da.DataRec.vString(), xo_id, xo_e);
        }

        /// <summary>
        /// Does nothing when the uploader has neither a team nor a project.
        /// </summary>
        public async Task Go(TrafficRouterCallInfo callInfo) {
            Obj proj_or_teamAE = GetProj_or_teamAE();

            if (proj_or_teamAE == null) {
                return;
            }
            parentEmailSettings = new ParentEmailSettings();
            // Included attributes are looked up by the chosen team or project id.
            parentEmailSettings.IncludeAttributes = await EParentEmailSettings.GetEmailAttributes(csu.dbAE, proj_or_teamAE.id);
            DataRec dr;
            if (proj_or_teamAE is Project) {
                dr                   = await EParentEmailSettings.GetFooter((Project)proj_or_teamAE);
                parentEmailSettings.Footer = dr;
            } else if (proj_or_teamAE is Team) {
                dr                   = await EParentEmailSettings.GetFooter((Team)proj_or_teamAE);
                parentEmailSettings.Footer = dr;
            }


            List<EmailAddress> emailTos = new();

            // Each entry must split on '|' into at least two non-empty parts: the first is passed
            // to SendGrid's EmailAddress as the address and the second as the display name. Empty
            // parts are dropped, so a doubled separator still yields two parts, but an entry with
            // fewer than two parts throws.
            foreach (string emailAdd in Emails) {
                string[] dets = emailAdd.Split(
                    new char[] { '|' },
                    StringSplitOptions.RemoveEmptyEntries);

                emailTos.Add(new EmailAddress(dets[0], dets[1]));
            }

            string EmailSubject1 = EmailSubject;
            // The subject doubles as the first line of the body; the "<no subject>" placeholder
            // applies only to the subject line and is set after the content is built, so an empty
            // subject leaves the first line blank.
            string customFirstLine = EmailSubject;

            Tuple<string,string> content = GetEmailContent(customFirstLine, emailTos);

            if (EmailSubject1 == null || EmailSubject1.Length == 0) {
                EmailSubject1 = "<no subject>";
            }
            
            EmailAddress emailFrom = new EmailAddress("no-reply@notifier.example", "ActivityExchange");
            // The text body is passed before the HTML body.
            await _ApiSecured.Notifications.SendNotificationAsync(callInfo, emailFrom,emailTos, EmailSubject1, content.Item2, content.Item1);

        }

        /// <summary> Returns <span class="hps">the content of</span> HTML and Text to use for an email.  
        /// html = string for HTML portion of email
        /// text = string for Text portion of email </summary>///
        private Tuple<string,string> GetEmailContent(string customFirstLine, List<EmailAddress> emailTos) {

            Tuple<string,string> t0_distList, t1_userComments, t2_HTMLFooter, t3_teamHeader, t4_teamFooter;
            Tuple<string,string> final;
            // debug names the section being built, so a failure is rethrown with that section's
            // name.
            string debug = "start";
            try {

                debug = "DistributionList";
                t0_distList     = GetEmailSection_DistributionList_Row(emailTos);
                debug = "User Comments";
                t1_userComments = GetEmailSection_UserComments_Row();
                debug = "LogoUnsubscribe";
                t2_HTMLFooter   = GetEmailSection_LogoUnsubscribe();
                debug = "TeamHeader";
                t3_teamHeader   = GetEmailSection_TeamHeader_Row();
                debug = "TeamFooter";
                // A missing footer yields empty strings rather than null, so the templates below
                // can always read Item1 and Item2.
                if (parentEmailSettings.Footer != null) {
                    t4_teamFooter = GetEmailSection_TeamFooter(parentEmailSettings.Footer.vString());
                } else {
                    t4_teamFooter = new Tuple<string,string>("","");
                }

                debug = "Content";
                final = GetEmailContentForEfforts();
            } catch (Exception ex) {
                throw new Exception("GetEmailContent: " + debug + " " + ex.Message);
            }
            // HTML order: client, asset and project heading; the first line; a table of submitter,
            // team, date, distribution list and comments; then the effort table, the team footer
            // and the fixed logo footer. Sections arrive already built, and only the values read
            // here are encoded here.
            string html = $@"
<html> 
<p>
<h3>{WebUtility.HtmlEncode(captu.client.D)} - {WebUtility.HtmlEncode(captu.asset.D)} - {WebUtility.HtmlEncode(captu.project.D)}</h3> 
<br>{WebUtility.HtmlEncode(customFirstLine)}
<hr>
<table>
<tr><td>Submitted by:</td>                      <td><a href={dq}{mailto}{WebUtility.HtmlEncode(user.GetEmail())}{dq}>{WebUtility.HtmlEncode(user.D)} - {WebUtility.HtmlEncode(user.GetEmail())}</a></td></tr>
{t3_teamHeader.Item1}
<tr><td>Date:</td>                      <td>{DateTime.Now.ToLongDateString()} - {DateTime.Now.ToLongTimeString()}</td></tr>
{t0_distList.Item1}
{t1_userComments.Item1}
</table>
<hr>
<br>  
{final.Item1}
<br><br><br>
{t4_teamFooter.Item1}
</p>
<br><br><br><hr><br> 
{t2_HTMLFooter.Item1}
</html>
";

            // The text body follows the same order with unencoded values.
            string text = $@"

{captu.client.D} - {captu.asset.D} - {captu.project.D}

{customFirstLine}


Date: {DateTime.Now.ToLongDateString()} - {DateTime.Now.ToLongTimeString()} 
User: {user.D} {mailto}{user.GetEmail()} 
{t3_teamHeader.Item2}
{t0_distList.Item2}
{t1_userComments.Item2}


{final.Item2}



{t4_teamFooter.Item2}



{t2_HTMLFooter.Item2}
";
            return new Tuple<string,string>(html, text);

        }


        /// <summary>
        /// Concatenates per-effort rows into one table. The counter is checked after each effort is
        /// added, so at most 101 are included: after the 100th, count is 100 and the loop
        /// continues; the 101st makes it 101, which is over 100, and the loop breaks.
        /// </summary>
        private Tuple<string,string> GetEmailContentForEfforts() {

            string htmlResult = "<table>";
            string textResult = "";
            int count = 0;
            foreach (effort eff in csu.efforts) {

                Tuple<string,string> fieldsFromActivity_htmlText = GetEmailContentForEffort_Rows(eff);

                htmlResult += fieldsFromActivity_htmlText.Item1;
                textResult += fieldsFromActivity_htmlText.Item2;
                
                count ++;
                if (count > 100) {
                    break;
                }
            }
            htmlResult += "</table>";

            return new Tuple<string,string>(htmlResult, textResult);

        }

        /// <summary> Returns a <span class="hps">tuple which contains 2 items:</span> html and text 
        /// 
        /// html = string for HTML portion of email
        /// text = string for Text portion of email
        /// </summary>

        private Tuple<string,string> GetEmailContentForEffort_Rows(effort eff) {

            string htmlMessage, textMessage;

            // Link to the activity, built from the project id and the activity id.
            string aeLink = AELink.GetURL(projTelbevex.id, eff.ai.id);
            string customStateMessage = "";
            
            Tuple<string,string> fieldsFromTeamAttributes_htmlText = GetEmailSection_TeamAttributes_Table(eff);

            // A custom state label is looked up only for efforts with a concrete new state; the
            // first custom state whose included_states contains the numeric state wins, and no
            // match leaves the cell empty.
            if (customStates != null && eff.cs.NewState != ActivityInstance.State.INSTANTIATING) {
                ActivityStateForAppScope acss = customStates.FirstOrDefault(q => q.included_states.Contains((int)eff.cs.NewState));
                if (acss != null) {
                    customStateMessage = acss.short_name + " (" + acss.long_description + ")";
                }
            }
            htmlMessage = $@"
<tr>
    <td style=""white - space:nowrap""><a href={dq}{aeLink}{dq}>{eff.ai.id}</a></td>
    <td>&nbsp;</td>
    <td style=""white - space:nowrap"">{WebUtility.HtmlEncode(eff.ai.D)}</td>
    <td>&nbsp;</td>
    <td>{WebUtility.HtmlEncode(customStateMessage)}</td>
</tr>";

            textMessage = $@"
Activity Reference: {eff.ai.id} {aeLink} 
Activity Name: {eff.ai.D} 
";
            // The attribute table goes in a nested row spanning three columns, after two empty
            // cells.
            if (fieldsFromTeamAttributes_htmlText != null) {
                htmlMessage += "<tr><td>&nbsp;</td><td>&nbsp;</td><td colspan=3>" + fieldsFromTeamAttributes_htmlText.Item1 + "</td></tr>";
                textMessage += fieldsFromTeamAttributes_htmlText.Item2;
            }
            return new Tuple<string,string>(htmlMessage, textMessage);

        }


        /// <summary>
        /// The team takes precedence over the project; the result is null when neither is set.
        /// </summary>
        private Obj GetProj_or_teamAE() {
            

            Obj ret = null;
            if (csu.teamAE != null) {
                ret = csu.teamAE;
            } else if (csu.projAE != null) {
                ret = csu.projAE;
            }

            return ret;

        }
    }

}
