/*
 * Sends email over SMTP. The constructor reads an ini file next to the module and takes sender and
 * server settings from its SendMail section. Two known sender addresses map to fixed server
 * settings; any other sender takes them from the file. Send() passes the instance fields to the
 * full Send overload. That overload checks recipients and credentials, builds the message and
 * sends it, and it reports any failure as false with a text in ErrMsg.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using Jalmevik;

namespace Jalmevik.Forest
{
    class Mail
    {
        /// <summary>
        /// Static, so each Initializtion that finds its file replaces the options for every
        /// instance.
        /// </summary>
        public static OptionCarry Options;
        public MailMessage msg = new MailMessage();
        public string MailTo = string.Empty;
        public string MailCC = string.Empty;
        public string MailFrom = string.Empty;
        public string MailFromName = string.Empty;
        public string MailFromUserName = string.Empty;
        public string MailFromPassword = string.Empty;
        public string MailFromSmtp = string.Empty;
        /// <summary>
        /// This default stays if the ini file is missing.
        /// </summary>
        public int MailFromSmtpPort = 25;
        public string Subject = string.Empty;
        public string Body = string.Empty;
        public bool IsBodyHtml = true;
        public string iniFile = string.Empty;
        public string ErrMsg = string.Empty;
        public bool MailReady = false;
        public List<Attachment> Attach = new List<Attachment>();
        /// <summary>
        /// Semicolon-separated file paths; Send attaches the ones that exist.
        /// </summary>
        public string sAttach = string.Empty;

        public Mail()
        {
            // If this file does not exist, no settings load and every string field stays empty.
            // Send then returns false with a text in ErrMsg.
            iniFile = Jalmevik.NoName.ApplicationPath + "\\" +  Jalmevik.NoName.ModuleFileName + ".ini";
            Initializtion(iniFile);
        }
        public void Initializtion()
        {
            Initializtion(iniFile);
        }
        public void Initializtion(string ls_FileName)
        {
            if (File.Exists(ls_FileName))
            {
                Options = new OptionCarry(ls_FileName);
                // When the key is missing, the default sender is used, which selects the second
                // fixed branch.
                MailFrom = Options.GetString("SendMail", "MailFrom", "notice@mail.example");
                if (MailFrom == "mail_send@mailer.example")
                {
                    MailFromName = "系统邮件通知";
                    MailFromSmtp = "smtp.sina.com";
                    MailFromUserName = "mail_send";
                    MailFromPassword = "YOUR_SMTP_PASSWORD";
                    MailFromSmtpPort = 25;
                }
                else if (MailFrom == "notice@mail.example")
                {
                    MailFromName = "系统邮件通知";
                    MailFromSmtp = "smtp.exmail.qq.com";
                    MailFromUserName = "notice@mail.example";
                    MailFromPassword = "YOUR_SMTP_PASSWORD";
                    MailFromSmtpPort = 25;
                }
                else
                {
                    // This branch never sets MailFromUserName, so the username is derived from the
                    // sender below.
                    MailFromName = Options.GetString("SendMail", "MailFromName");
                    MailFromSmtp = Options.GetString("SendMail", "SMTP");
                    MailFromPassword = Options.GetString("SendMail", "Password");
                    MailFromSmtpPort = Options.GetInt32("SendMail", "SmtpPort", 25);
                }
                if (MailFromUserName == string.Empty) MailFromUserName = MailFrom.Substring(0, MailFrom.IndexOf('@'));
            }
        }
        public bool Send()
        {
            // A field changed after construction, such as MailTo or Body, is used as it is at the
            // time of the call.
            return Send(MailFrom, MailFromName, MailFromUserName, MailFromPassword, MailFromSmtp, MailFromSmtpPort, MailTo, MailCC, Subject, Body, IsBodyHtml, sAttach, Attach);
        }
        public bool Send(string ls_MailFrom, string ls_MailFromName, string ls_MailFromUserName, string ls_MailFromPassword, string ls_MailFromSmtp, int li_SmtpPort, string ls_MailTo, string ls_MailCC, string ls_Subject, string ls_Body, bool lb_IsBodyHtml, string ls_sAttach, List<Attachment> la_Attach)
        {
            MailMessage msg = new MailMessage(); 
            int to_count = 0;
            foreach (string s in ls_MailTo.Split(';'))
            {
                if (s == string.Empty) continue;
                if (!Jalmevik.base_function.IsEmailAddress(s.Trim())) continue;
                msg.To.Add(new MailAddress(s.Trim()));
                to_count++;
            }
            // The checks run in this order: recipients, SMTP host, sender, username, password. The
            // first to fail sets ErrMsg.
            if (to_count == 0)
            {
                ErrMsg = "无有效收件人!";
                return false;
            }
            if (ls_MailFromSmtp == string.Empty)
            {
                ErrMsg = "发送地址为空!";
                return false;
            }
            if (ls_MailFrom == string.Empty)
            {
                ErrMsg = "发件为不能为空!";
                return false;
            }
            msg.From = new MailAddress(ls_MailFrom);
            if (ls_MailFromUserName == string.Empty) ls_MailFromUserName = ls_MailFrom.Substring(0, ls_MailFrom.IndexOf('@'));
            if (ls_MailFromUserName == string.Empty)
            {
                ErrMsg = "验证用户名不能为空!";
                return false;
            }
            if (ls_MailFromPassword == string.Empty)
            {
                ErrMsg = "验证密码不能为空!";
                return false;
            }
            msg.Subject = ls_Subject;
            msg.SubjectEncoding = Encoding.UTF8;
            msg.Body = ls_Body;
            msg.BodyEncoding = Encoding.UTF8;
            msg.IsBodyHtml = lb_IsBodyHtml;
            // An empty or invalid CC entry is skipped, and having no CC is not an error.
            foreach (string s in ls_MailCC.Split(';'))
            {
                if (s == string.Empty) continue;
                if (!Jalmevik.base_function.IsEmailAddress(s)) continue;
                msg.CC.Add(new MailAddress(s));
            }

            // The caller's Attachment objects are added as they are. They are disposed at the end
            // of the send, so they cannot be reused afterwards.
            foreach (Attachment item in la_Attach)
            {
                msg.Attachments.Add(item);
            }
            // A path that does not exist is skipped without any error.
            foreach (string s in ls_sAttach.Split(';'))
            {
                if (s == string.Empty) continue;
                if (File.Exists(s) && File.Exists(s)) msg.Attachments.Add(new Attachment(s));
            }

            SmtpClient client = new SmtpClient();
            client.Host = ls_MailFromSmtp;
            client.Port = li_SmtpPort;
            client.Credentials = new System.Net.NetworkCredential(ls_MailFromUserName, ls_MailFromPassword);
            // Any send exception is caught and its message stored in ErrMsg. The method returns
            // false and does not rethrow. Either way the attachments' files are released.
            try
            {
                client.Send(msg);
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                return false;
            }
            finally
            {
                msg.Attachments.Dispose();
            }
            return true;
        }
    }
}
