/*
 * Mails the player's feedback (the email address and message typed into two input fields) over
 * SMTP, attaching a copy of the game's output log when one exists. SendBtnClicked calls
 * SendMailMessage, which builds the HTML message, asks BuildAttachment for the log copy, and sends
 * it. Exceptions are logged rather than shown, and the window is destroyed whether or not sending
 * succeeded. SMTP credentials are read from environment variables at send time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mime;
using System.IO;

public class UIWinFeedbackForm : UIWindowPanel
{
    public InputField EmailField;
    public InputField MessageField;

    public void CancelBtnClicked()
    {
        Destroy();
    }

    public void SendBtnClicked()
    {
        try
        {
            SendMailMessage();
        }
        catch(Exception e)
        {
            Debug.LogError("Error Mailing Feedback Form :: " + e.ToString());
        }
        // Runs after both success and failure, so the form always closes once Send is pressed.
        Destroy();
    }

    private void SendMailMessage()
    {
        MailMessage mail = new MailMessage();
        // MailAddress parses the typed text, so an empty or malformed address throws here and is
        // caught by SendBtnClicked before anything is sent.
        mail.From = new MailAddress(EmailField.text);
        mail.To.Add("owner@studio.example");
        mail.To.Add("feedback@studio.example");
        mail.IsBodyHtml = true;
        mail.Subject = "Mercury Fallen :: In Game Feedback Form";
        //create the body message with the user entered's email and message
        var bodyMessage = string.Format("Email: {0}", EmailField.text);
        // The body is HTML, so only the br tags break lines; the plain newlines are ignored when
        // it is rendered.
        bodyMessage += "\n\n<br><br>Message: \n<br>" + MessageField.text;
        mail.Body = bodyMessage;
        //attempt to build an attachment from output log.
        var attachment = BuildAttachment();
        if(attachment != null)
        {
            Debug.Log("Log File Exists!");
            mail.Attachments.Add(attachment);
        }
        //send the mail.
        SmtpClient smtpClient = new SmtpClient("smtp.gmail.com");
        smtpClient.Port = 587;
        smtpClient.Credentials = new NetworkCredential(Environment.GetEnvironmentVariable("MF_FEEDBACK_SMTP_USER"), Environment.GetEnvironmentVariable("MF_FEEDBACK_SMTP_PASSWORD"));
        smtpClient.EnableSsl = true;
        // This callback is set on the process-wide ServicePointManager, so it governs every later
        // TLS connection, not just this client. It accepts a certificate only when no policy
        // errors are reported.
        ServicePointManager.ServerCertificateValidationCallback =
                delegate (object s, X509Certificate certificate,
                     X509Chain chain, SslPolicyErrors sslPolicyErrors)
                { return sslPolicyErrors == SslPolicyErrors.None; };
        // Send failures are caught here, so the catch in SendBtnClicked only sees errors from
        // building the message.
        try
        {
            smtpClient.Send(mail);
        }
        catch(Exception e)
        {
            Debug.LogError("Error Mailing Feedback Form :: " + e.ToString());
        }
    }

    private Attachment BuildAttachment()
    {
        string dataFolder = Path.Combine(Path.GetFullPath("."), "MercuryFallen_Data");
        var logFile = Path.Combine(dataFolder, "output_log.txt");
        var logFile2 = Path.Combine(dataFolder, "log.txt");
        // With no log present this returns null, and the mail goes out without an attachment.
        if(!File.Exists(logFile))
        {
            return null;
        }
        // Any earlier copy is deleted first because File.Copy without overwrite throws when the
        // target already exists.
        if(File.Exists(logFile2))
        {
            File.Delete(logFile2);
        }
        File.Copy(logFile, logFile2);
        Attachment data = new Attachment(logFile2, MediaTypeNames.Application.Octet);
        ContentDisposition disposition = data.ContentDisposition;
        disposition.CreationDate = System.IO.File.GetCreationTime(logFile2);
        disposition.ModificationDate = System.IO.File.GetLastWriteTime(logFile2);
        disposition.ReadDate = System.IO.File.GetLastAccessTime(logFile2);
        disposition.FileName = Path.GetFileName(logFile2);
        disposition.Size = new FileInfo(logFile2).Length;
        disposition.DispositionType = DispositionTypeNames.Attachment;
        return data;
    }
}
