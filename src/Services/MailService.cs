/*
 * Builds, stores and sends site messages. MessageService turns an IMailConfig and a model into a
 * Message row: it formats sender, subject and recipients, renders the body from a view or a text
 * template, saves the row in the site's repository and hands it to a background queue.
 * processMessage later picks the highest-priority IMessageSender that accepts the message and
 * retries it with growing delays, writing the status back to the database after each attempt.
 * ElvavexMailSender is the email sender, choosing SMTP settings per site from a configuration
 * loaded once and shared by all instances.
 */
using AegisImplicitMail;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Extenders;
using Elvavex.Helpers;
using Elvavex.Services;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models.Contents;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Compilation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public class ElvavexMailSender : IMessageSender
    {
        /// <summary>
        /// Static, so the SMTP configuration is loaded by the first constructed sender and reused
        /// by all later instances until the process restarts.
        /// </summary>
        static SmtpConfig smtpConfig;
        
        public ElvavexMailSender()
        {
            // MessageService picks senders by descending Priority, so this value decides whether
            // another sender that also accepts email is tried first.
            Priority = 100;
            MessageType = Models.Contents.Message.MessageTypeEnum.Email;
            if (smtpConfig == null)
                smtpConfig = new SmtpConfig().AsActualOrCreate();
        }

        public int Priority { get; }
        public Models.Contents.Message.MessageTypeEnum MessageType { get; }

        public virtual bool CanSendMessage(Models.Contents.Message msg, Site site)
        {
            return msg.MessageType == (int)Models.Contents.Message.MessageTypeEnum.Email;
        }

        public virtual bool SendMessage(Models.Contents.Message msg, Site site)
        {
            var smtp = getSmtp(site);
            return SendMessage(msg, smtp);
        }

        /// <summary>
        /// Uses the site-specific entry keyed by site.Name when one exists, otherwise the global
        /// settings; a null site or a missing Sites map also falls back to Global. If neither gives
        /// settings, ArgumentNullException is thrown.
        /// </summary>
        protected virtual Smtp getSmtp(Site site)
        {
            var smtp = smtpConfig.Global;
            if (site != null && smtpConfig.Sites != null)
                smtp = smtpConfig.Sites.GetValue(site.Name, smtp);
            if (smtp == null)
                throw new ArgumentNullException("Smtp settings not found in site: {0}".FormatWith(site.FullName));
            return smtp;
        }

        /// <summary>
        /// Builds a MIME message from the stored Message and sends it synchronously; any exception,
        /// including an invalid sender address rejected by MailAddress, propagates to the caller,
        /// where processMessage counts it as a failed attempt.
        /// </summary>
        public virtual bool SendMessage(Models.Contents.Message msg, Smtp smtp)
        {
            using (MimeMailMessage mm = new MimeMailMessage())
            {
                mm.From = new MailAddress(msg.Sender);

                // Recipients are stored one per line by MessageService; splitting on the newline
                // characters with RemoveEmptyEntries drops the blank entries that a CRLF pair or
                // the trailing newline would leave.
                string[] recipients = msg.Recipients.Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string to in recipients)
                    mm.To.Add(to);

                if (!string.IsNullOrEmpty(msg.AttachmentFiles))
                {
                    string[] files = msg.AttachmentFiles.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string file in files)
                    {
                        // An entry with '=' is an inline attachment written as name=data. For
                        // "logo.png=data:image/png;base64,AAAA" the name is "logo.png", i moves
                        // past "base64" onto the comma, and "AAAA" is decoded; for "logo.png=AAAA"
                        // decoding starts right after '='. Entries without '=' are read as file
                        // paths.
                        if (file.Contains("="))
                        {
                            //obrazky lze použít v emailu tak, že se do src odkážeme na content-id
                            //cid:{file-name-with-extension}
                            //například <img src=”cid:IMG_5192.JPG”>

                            var i = file.IndexOf('=');
                            var name = file.Substring(0, i);
                            if (file.Contains("base64"))
                                i = file.IndexOf("base64") + 6;
                            var data = Convert.FromBase64String(file.Substring(i + 1));
                            var ms = new MemoryStream(data);
                            ms.Position = 0;
                            var att = new MimeAttachment(ms, name, AttachmentLocation.Inline);
                            // The content id equals the name, which is what a cid:name reference
                            // in the HTML body resolves to.
                            att.ContentId = name;
                            att.Location = AttachmentLocation.Inline;
                            mm.Attachments.Add(att);
                        } else
                            mm.Attachments.Add(new MimeAttachment(file));
                    }
                }


                mm.Subject = msg.Subject;
                // The body is read from the file stored against the Text property, not from an
                // inline column.
                mm.Body = msg.GetFileText((Message it) => it.Text);
                mm.IsBodyHtml = msg.IsHtml == true;
                mm.BodyEncoding = Encoding.UTF8;
                mm.SubjectEncoding = Encoding.UTF8;

                // SSL on port 465 goes through MimeMailer; every other combination uses the
                // SmtpClient built from the settings.
                if (smtp.EnableSsl && smtp.Port == 465)
                {
                    var client = new MimeMailer(smtp.Host, smtp.Port);
                    // Credentials are sent only when a user name is configured; otherwise
                    // authentication is switched off.
                    if (!string.IsNullOrEmpty(smtp.UserName))
                    {
                        client.User = smtp.UserName;
                        client.Password = smtp.Password;
                        client.AuthenticationMode = AuthenticationType.Base64;
                    }
                    else
                    {
                        client.AuthenticationMode = AuthenticationType.Disabled;
                    }
                    if (smtp.EnableSsl) 
                        client.SslType = smtp.Port == 465 ? SslMode.Ssl : SslMode.Auto;

                    //dirty hack - library solution (async) is not work - use hack to do it "blocking mode"
                    Exception sendError = null;
                    // The handler only records the error; the check after SendMail rethrows it so
                    // the failure reaches the caller like a synchronous exception would.
                    client.SendCompleted += (sender, e) =>
                    {
                        if (e.Error != null)
                            sendError = e.Error;
                    };
                    client.SendMail(mm);
                    if (sendError != null)
                        throw sendError;

                }
                else
                {
                    using var client = smtp.ToSmtpClient();
                    client.Send(mm);
                }
                mm.Dispose();
            }
            // Reached only after a successful send, because a send error throws earlier; delete
            // failures are swallowed so a missing or locked file does not turn a sent message into
            // a failure.
            if (!string.IsNullOrEmpty(msg.AttachmentFiles))
            {
                if (msg.DeleteAtachmentsAfterSend == true)
                {
                    string[]? files = msg.AttachmentFiles.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {

                        }
                    }
                }

            }
            return true;
        }
    }

    /// <summary>
    /// Creates Message rows from mail configurations, sends them through the registered
    /// IMessageSender implementations and resends stored messages that have not been sent.
    /// </summary>
    public class MessageService 
    {
        private IEnumerable<IMessageSender> senders;
        private ILogger<MessageService> logger;
        private IViewRenderService renderService;
        private RepositoryService repositoryService;
        private IServiceProvider serviceProvider;

        public MessageService(IEnumerable<IMessageSender> senders, ILogger<MessageService> logger, IViewRenderService renderService, RepositoryService repositoryService, IServiceProvider serviceProvider)
        {
            this.senders = senders;
            this.logger = logger;
            this.renderService = renderService;
            this.repositoryService = repositoryService;
            this.serviceProvider = serviceProvider;
        }



        /// <summary>
        /// Configurations are processed one after another, each awaited, so a failure in one stops
        /// the rest.
        /// </summary>
        public async Task SendMessages(IEnumerable<IMailConfig> messageConfigs, object model, object linkObject = null)
        {
            foreach (var cfg in messageConfigs)
                await SendMessage(cfg, model, linkObject);
        }
        

        /// <summary>
        /// Wraps folder and UUID in a linkParam so the main overload can copy them into
        /// ParentFolder and ParentUUID.
        /// </summary>
        public async Task SendMessage(IMailConfig cfg, object model, string linkFolder, string linkUUID)
        {
            await SendMessage(cfg, model, new linkParam(linkFolder, linkUUID));
        }

        /// <summary>
        /// Carries a parent reference given as plain strings, for callers that have no ContentBase
        /// instance.
        /// </summary>
        class linkParam
        {
            public linkParam(string linkFolder, string linkUUID)
            {
                this.LinkFolder = linkFolder;
                this.LinkUUID = linkUUID;
            }
            public string LinkFolder { get; set; }
            public string LinkUUID { get; set; }
        }

        /// <summary>
        /// get message with given UUID from repository of the site
        /// </summary>
        /// <param name="site"></param>
        /// <param name="UUID"></param>
        /// <returns></returns>
        public Models.Contents.Message GetMessage(Site site, string UUID) 
        {
            // Each call opens and disposes its own context on the site's repository; null is
            // returned when no row has that UUID.
            using (var ctx = RepositoryDbContext.Create(site.Repository))
                return ctx.Set<Models.Contents.Message>().FirstOrDefault(it => it.UUID == UUID);
        }

        /// <summary>
        /// save ContentMessage into database
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="model"></param>
        /// <param name="linkObject"></param>
        /// <returns></returns>
        public async Task<Models.Contents.Message> SendMessage(IMailConfig cfg, object model, object linkObject = null)
        {
            //get site
            if (string.IsNullOrEmpty(cfg.SiteName))
                throw new ArgumentException("SiteName of mailconfig must be defined", nameof(cfg.SiteName));
            // All four fields are checked before any lookup, so an incomplete config throws
            // ArgumentException without touching the database.
            if (string.IsNullOrEmpty(cfg.SenderAddress))
                throw new ArgumentException("SenderAddress of mailconfig must be defined", nameof(cfg.SenderAddress));
            if (string.IsNullOrEmpty(cfg.RecipientAddresses))
                throw new ArgumentException("RecipientAddresses of mailconfig must be defined", nameof(cfg.RecipientAddresses));
            if (string.IsNullOrEmpty(cfg.Subject))
                throw new ArgumentException("Subject of mailconfig must be defined", nameof(cfg.Subject));

            // AsActual(false) yields null when the site cannot be resolved, which becomes an
            // ArgumentException naming the site.
            var site = new Site(cfg.SiteName).AsActual(false);
            if (site == null)
                throw new ArgumentException("Cannot get site '" + cfg.SiteName + "'", nameof(cfg.SiteName));

            if (string.IsNullOrEmpty(site.Repository))
                throw new ArgumentException("Site '" + cfg.SiteName + "' does not have repository defined.", nameof(cfg.SiteName));

            var repo = new Repository(site.Repository).AsActual(false);
            if (repo == null)
                throw new ArgumentException("Cannot get repository '" + site.Repository + "' from site " + site.FullName, nameof(cfg.SiteName));

            var msg = ContentBase.Create<Models.Contents.Message>();
            // Uses the repository's existing schema for the message type, or falls back to
            // CheckSchema on the repository service when none is found.
            var schema = new Schema(repo, msg.SchemaName).AsActual(false) ?? repositoryService.CheckSchema<Models.Contents.Message>(repo.Name, true);
            msg.FolderName = "_Messages";
            msg.ConfigUUID = cfg.UUID;
            msg.IsHtml = cfg.IsHtml;
            msg.MessageType = (int)cfg.MessageType;
            // Sender, subject and recipients are templates filled from the model by FormatWith.
            msg.Sender = cfg.SenderAddress.FormatWith(model);
            msg.Subject = cfg.Subject.FormatWith(model);
            var recipients = cfg.RecipientAddresses.FormatWith(model);
            // An empty formatted recipient list ends the call with null and nothing is saved.
            if (string.IsNullOrEmpty(recipients))
                return null;

            foreach (var toAddress in recipients.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                msg.Recipients = msg.Recipients + toAddress + System.Environment.NewLine;
            }
            // The view-context argument is ignored, so the view always receives the caller's
            // model.
            var text = await formatMessage(cfg, vc => model);
            // The rendered text is stored as a file named message.html or message.txt according to
            // IsHtml.
            msg.SetFile((Message it) => it.Text, text.GetStream(), "message." + (cfg.IsHtml ? "html" : "txt"));

            

            if (cfg.AttachmentFiles != null && cfg.AttachmentFiles.Any())
            {
                //nodes can be uuids or virtual paths, only physical paths can be set into sending files
                msg.AttachmentFiles = cfg.AttachmentFiles.Select(it => File.Exists(it) ? it : Environment.Current.MapVirtualPath(it)).Join(System.Environment.NewLine, true);
            }
            msg.DeleteAtachmentsAfterSend = cfg.DeleteAtachmentsAfterSend;

            msg.SiteName = site.FullName;
            msg.Status = (int)Models.Contents.Message.StatusEnum.Waiting;
            // A ContentBase link uses its own folder and UUID; a linkParam supplies them directly.
            if (linkObject != null)
            {
                if (linkObject is ContentBase)
                {
                    msg.ParentFolder = ((ContentBase)linkObject).FolderName;
                    msg.ParentUUID = ((ContentBase)linkObject).UUID;
                }
                if (linkObject is linkParam && linkObject != null)
                {
                    msg.ParentFolder = ((linkParam)linkObject).LinkFolder;
                    msg.ParentUUID = ((linkParam)linkObject).LinkUUID;
                }
            }
            var canSend = true;
            // The highest-priority sender that accepts the message is chosen; without one the
            // message is marked Error.
            var sender = senders.OrderByDescending(it => it.Priority).FirstOrDefault(it => it.CanSendMessage(msg, site));
            if (sender == null)
            {
                msg.Error = $"Cannot find sender for message type: {cfg.MessageType}";
                msg.Status = (int)Models.Contents.Message.StatusEnum.Error;
                canSend = false;
            }
            // Recipients can still be empty here when the formatted list holds only separators,
            // such as ";,".
            if (string.IsNullOrEmpty(msg.Recipients))
            {
                msg.Error = $"Empty recipient for message type: {cfg.MessageType}";
                msg.Status = (int)Models.Contents.Message.StatusEnum.Error;
                canSend = false;
            }

            // A subclass can change the message or return false to stop before anything is saved.
            if (!customizeMessage(msg, cfg, model))
                return null;
            // The message is saved even when it cannot be sent, so the error and status stay
            // recorded in the repository.
            using(var ctx = RepositoryDbContext.Create(site.Repository))
            {
                ctx.InitializeSchema(schema);
                ctx.Save(msg);
            }

            if (!canSend)
                return msg;  //message must be save before end

            // Only messages with a sender and recipients reach the background queue; sending
            // happens there, not in this call.
            BackgroundSendmessageService.AddMessage(msg, site, sender, 500, 3);
            return msg;

        }

        /// <summary>
        /// return true if message will be saved and background added, can chance message before send
        /// view value from IMailConfig are stored and is not needed to change
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cfg"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected virtual bool customizeMessage(Models.Contents.Message msg, IMailConfig cfg, object model)
        {
            // Default keeps every message unchanged.
            return true;
        }

        /// <summary>
        /// return messages from database that are not sent yet
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<Models.Contents.Message> getResendMessages(Site site, bool retryFailed = false)
        {
            // The site is reloaded first; a site without a repository yields no messages.
            site = site.AsActual(false);
            if (string.IsNullOrEmpty(site.Repository))
                return new Models.Contents.Message[0];

            using (var ctx = RepositoryDbContext.Create(site.Repository))
            {
                // Only rows with no sent time are candidates.
                var q = ctx.Set<Models.Contents.Message>().Where(it => it.Sended == null);
                // Without retryFailed, only statuses numerically below SendingFailed are returned;
                // with it, every status except SendingFailed qualifies.
                q = retryFailed ? q.Where(it => it.Status != (int)Models.Contents.Message.StatusEnum.SendingFailed) : q.Where(it => it.Status < (int)Models.Contents.Message.StatusEnum.SendingFailed);
                return q.ToArray();
            }
        }

        /// <summary>
        /// get message from database that are not send yet and send them
        /// </summary>
        /// <returns></returns>
        public async Task ResendMessages(Site site, bool retryFailed = false)
        {
            // Messages are sent one at a time, each awaited.
            var msgs = getResendMessages(site, retryFailed);
            foreach (var msg in msgs)
            {
                // maxRetry is the stored RetryCount plus five, so each resend run allows five more
                // attempts; a message with RetryCount 3 fails for good when RetryCount reaches 8.
                await processMessage(msg, site, null, 5000, (msg.RetryCount ?? 0) + 5);
            }
        }

        /// <summary>
        /// Sets the status on the in-memory message and then stores the message's state in its row;
        /// a failed database update is only logged, so sending can continue.
        /// </summary>
        private void saveState(Models.Contents.Message msg, Models.Contents.Message.StatusEnum state)
        {
            msg.Status = (int)state;
            using (var ctx = RepositoryDbContext.Create(msg.Repository))
            {
                try
                {
                    // The row is reloaded by UUID in a fresh context and overwritten with the
                    // in-memory values; if no row exists, only the in-memory status changes.
                    var dbMsg = ctx.Set<Models.Contents.Message>().FirstOrDefault(it => it.UUID == msg.UUID);
                    if (dbMsg != null)
                    {
                        // The whole state: status, sent time, retry count and error.
                        ctx.Entry(dbMsg).CurrentValues.SetValues(msg);
                        ctx.Save(dbMsg);
                    }

                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"Error when change message (UUID: {msg.UUID}) state to {state}.");
                }
                
            }
        }

        /// <summary>
        /// try to send single message by IMessageSender, return null if success, else exception
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="site"></param>
        /// <returns></returns>
        protected internal virtual async Task<Exception> processMessage(Models.Contents.Message msg, Site site, IMessageSender sender, int timeout = 5000, int maxRetry = 5)
        {
            // Missing site and sender are resolved from the message itself; a lookup failure is
            // returned as an exception without changing the message's status.
            if (site == null)
            {
                site = new Site(msg.SiteName).AsActual(false);
                if (site == null)
                    return new Exception("Site with name '" + msg.SiteName + "' not found.");
            }
            if (sender == null)
            {
                sender = senders.OrderByDescending(it => it.Priority).FirstOrDefault(it => it.CanSendMessage(msg, site));
                if (sender == null)
                    return new NotImplementedException($"There is no sender defined for this type ('{msg.MessageType}') of message.");
            }
            // Marks the row Processing before the first attempt.
            saveState(msg, Models.Contents.Message.StatusEnum.Processing);
            while (true)
            {
                try
                {
                    // A success sets the sent time and Sended status and returns null.
                    sender.SendMessage(msg, site);
                    msg.Sended = DateTime.Now;
                    saveState(msg, Models.Contents.Message.StatusEnum.Sended);
                    return null;
                }
                catch (Exception ex)
                {
                    // RetryCount and the full stack trace are saved after each failure; the status
                    // becomes Error once RetryCount reaches maxRetry, otherwise SendingFailed.
                    msg.RetryCount = (msg.RetryCount ?? 0) + 1;
                    msg.Error = ex.GetFullStackTrace();
                    msg.LastRetry = DateTime.Now;
                    saveState(msg, msg.RetryCount >= maxRetry ? Models.Contents.Message.StatusEnum.Error : Models.Contents.Message.StatusEnum.SendingFailed);
                    if (msg.RetryCount >= maxRetry)
                    {
                        logger.LogError(ex, $"Error when sending message after {msg.RetryCount} retries.");
                        return ex;
                    }
                    else
                        await Task.Delay(1 + 5000 * (msg.RetryCount ?? 0));
                }
            }
        }

        /// <summary>
        /// Renders the body from a view when one is available, otherwise fills cfg.Text with the
        /// model. Rendering errors are returned as the body text, not thrown.
        /// </summary>
        protected virtual async Task<string> formatMessage(IMailConfig cfg, Func<ViewContext, object> getModel)
        {
            var body = cfg.MailViewName;
            var viewName = cfg.MailViewName; //format
            // Without MailViewName, a MailConfig whose data file exists on disk is rendered
            // through its relative data path.
            if (string.IsNullOrEmpty(viewName) && cfg is MailConfig)
            {
                var file = ((MailConfig)cfg).GetDataFilePath();
                if (File.Exists(file))
                    viewName = ((MailConfig)cfg).GetRelativeDataPath();
            }
            if (!string.IsNullOrEmpty(viewName))
            {
                // Rendering needs a site, so an empty SiteName returns an error text as the body.
                if (string.IsNullOrEmpty(cfg.SiteName))
                    return "Chyba formátování: v IMailConfig SiteName nesmí být prázdný pokud je použit MailViewName";

                try
                {
                    body = await renderService.RenderToStringAsync(cfg.SiteName, viewName, getModel);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Chyba formátování mailu.");
                    // Newlines in the error text become <br /> plus newline so the stack trace
                    // keeps its lines in an HTML body.
                    return ("Chyba formátování: " + ex.GetFullStackTrace()).Replace(System.Environment.NewLine, "<br />" + System.Environment.NewLine);
                }

            }
            else
            {
                // getModel is called with null here; for a preview, getTestModelForView therefore
                // returns null and the template is filled without a model.
                body = cfg.Text.FormatWith(getModel(null));
            }

            return body;
        }

    
        /// <summary>
        /// Builds a sample model for previews from the model type declared by the view.
        /// </summary>
        protected virtual object getTestModelForView(ViewContext viewContext) 
        {
           
            if (viewContext == null || viewContext.View == null)
                return null;

            var ttype = ((ViewRenderService)renderService).GetViewModelType(viewContext.View);
            if (ttype == null)
                return null;
            // A registered IPreviewModelService for the model type takes precedence.
            var srv = (IPreviewModelService)serviceProvider.GetService(typeof(IPreviewModelService<>).MakeGenericType(ttype));
            if (srv != null)
                return srv.GetPreviewModel(viewContext);

            if (ttype.IsAssignableTo(typeof(ContentBase)))
            {
                // For content types, the first row of the generic Set of that type in the "base"
                // repository is used, invoked through reflection because the type is known only at
                // run time; an empty table gives null.
                using (var ctx = RepositoryDbContext.Create("base"))
                {
                    var rows = (IQueryable)ReflectionHelper.InvokeGeneric(typeof(RepositoryDbContext), ctx, new[] { ttype }, nameof(ctx.Set));
                    return rows.Cast<ContentBase>().FirstOrDefault();
                }

            }
            else
                return Activator.CreateInstance(ttype);
        }



        /// <summary>
        /// Renders the message with a sample model and returns the text; nothing is saved or sent.
        /// </summary>
        public async Task<string> PreviewMessageAsync(IMailConfig cfg)
        {
            return await formatMessage(cfg, getTestModelForView);
        }


    }
}
