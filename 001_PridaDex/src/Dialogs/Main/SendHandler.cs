/*
 * Sends a report about a caught exception by e-mail and/or web upload, showing an optional
 * progress dialog. SendMessage first runs ProcessOutData, which adds the user's input to the
 * newest log entry, saves the log, sets environment variables and gathers the log and screenshot
 * files into the shared attachments list. If sending is required, RunSendMessage adds an XML copy
 * and zips every attachment into one archive. It then sends e-mail before the web report, and
 * finally deletes the temporary files it created. The dialog runs on its own thread and gets
 * progress through the StatusChanged and DataSent events and through the Smtp instance's events.
 */
using System;
using System.Collections.Generic;
using PridaDex.Debugging;
using PridaDex.Dialogs.Send;
using PridaDex.Exceptions;
using PridaDex.Log;
using PridaDex.Net;
using ICSharpCode.SharpZipLib.Zip;
using Screenshot = PridaDex.Debugging.Screenshot;
namespace PridaDex.Dialogs.Main
{
  public class SendHandler
  {
    /// <summary>
    /// Outcome of one send step; srAbort means the step was skipped or vetoed by a notify handler,
    /// so CheckSuccessSent shows no message for it.
    /// </summary>
    private enum SendMsgResult
    {
      srAbort,
      srSent,
      srError,
    }
    private delegate void Close_Delegate();

    private event EventHandler<StatusChangedEventArgs> StatusChanged;

    private event EventHandler<ProgressBarEventArgs> DataSent;

    /// <summary>
    /// One shared Smtp instance, so CreateSendDialog can subscribe the dialog to its events before
    /// SendEmailMessage uses it.
    /// </summary>
    private Smtp _smtp = new Smtp();
    private string logFile = string.Empty;
    private string xmlFile = string.Empty;
    private string zipFile = string.Empty;
    private string screenShotFile = string.Empty;
    /// <summary>
    /// Built up in stages: ProcessOutData fills it with callback files, the log and the screenshot;
    /// AddXmlFile appends the XML copy; ZipAttachedFiles replaces the whole list with the single
    /// zip that both send paths upload.
    /// </summary>
    private readonly StringList attachments = new StringList();
    /// <summary>
    /// Set by the dialog thread in CreateSendDialog and read by the sending thread, so it may still
    /// be null when no dialog is shown.
    /// </summary>
    private SendDialog indicator;
    private ExceptionData _exceptData;
    public ExceptionData ExceptData
    {
      get { return _exceptData; }
      set
      {
        _exceptData = value;
      }
    }

    public SendHandler(ExceptionData exceptData)
    {
      ExceptData = exceptData;
    }

    /// <summary>
    /// Entry point: the log is always processed and saved, even when nothing is sent, and sending
    /// only starts when IsRequiredSendMessage agrees.
    /// </summary>
    public void SendMessage()
    {
      if (ExceptData.CheckData.ShowExceptionDialog)
      {
        ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atShowedExceptionInfo);
      }
      ProcessOutData();
      if (IsRequiredSendMessage())
      {
        RunSendMessage();
      }
    }

    /// <summary>
    /// Requires ProcessOutData to have run first, because it relies on the attachments list and
    /// logFile that ProcessOutData sets.
    /// </summary>
    private void RunSendMessage()
    {
      AddXmlFile();
      // Runs after AddXmlFile so the XML copy ends up inside the archive.
      ZipAttachedFiles();

      if (IsRequiredShowSendDialog())
      {
        var newThread = new System.Threading.Thread(CreateSendDialog);
        newThread.Start();
        // The sends below report to the dialog and close it through BeginInvoke, which needs its
        // window handle, so they wait until the dialog thread has shown it.
        while (newThread.IsAlive && (indicator == null || !indicator.IsHandleCreated))
          System.Threading.Thread.Sleep(10);
      }
      // Pumps pending window messages on this thread before each blocking send step, so its own
      // windows stay responsive between steps.
      System.Windows.Forms.Application.DoEvents();
      var SendEmailResult = SendEmailMessage();
      CheckSuccessSent(SendEmailResult);
      System.Windows.Forms.Application.DoEvents();
      string resultMsg;
      HttpResponse resultResponse;
      // The web step runs even when e-mail failed; each result gets its own success or failure
      // message.
      var SendWebResult = SendWebMessage(out resultMsg, out resultResponse);
      CheckSuccessSent(SendWebResult);
      System.Windows.Forms.Application.DoEvents();
      // Closing is marshalled onto the dialog's thread; when it closes, Application.Run in
      // CreateSendDialog returns and that thread ends.
      if (indicator != null && indicator.IsHandleCreated)
        indicator.BeginInvoke(new Close_Delegate(() => { indicator.closeDialog(); }));

      // An empty path means the file was never created, so nothing is deleted for it.
      if (screenShotFile != string.Empty)
        System.IO.File.Delete(screenShotFile);
      if (zipFile != string.Empty)
        System.IO.File.Delete(zipFile);
      // With sndSendEntireLog on, logFile is the program's real log file and must stay; only the
      // temporary copy is removed.
      if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndSendEntireLog) == 0 &&
          logFile != string.Empty)
        System.IO.File.Delete(logFile);
      if (xmlFile != string.Empty)
        System.IO.File.Delete(xmlFile);
    }

    /// <summary>
    /// Writes the newest log entry (index Count - 1) as XML into the temp folder, named after the
    /// log file's base name, and queues it for zipping.
    /// </summary>
    private void AddXmlFile()
    {
      if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndSendXMLLogCopy) != 0)
      {
        xmlFile = System.IO.Path.GetTempPath() +
                  System.IO.Path.GetFileNameWithoutExtension(ExceptData.InData.Options.LogFileName()) + RunTimeResource.xml;
        LogFileConverter.SaveAsXml(ExceptData.InData.Log, ExceptData.InData.Log.Count - 1, xmlFile);
        attachments.Add(xmlFile);
      }
    }

    /// <summary>
    /// Shows a success or failure box only for steps that actually ran, and only when
    /// sndShowSuccessFailureMsg is set.
    /// </summary>
    private void CheckSuccessSent(SendMsgResult sendResult)
    {
      if (sendResult == SendMsgResult.srAbort)
        return;
      if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndShowSuccessFailureMsg) == 0)
        return;
      if (sendResult == SendMsgResult.srSent)
      {
        System.Windows.Forms.MessageBox.Show(ExceptData.InData.Options.GetCustomText(MessageType.mtSend_SuccessMsg));
      }
      else
      {
        System.Windows.Forms.MessageBox.Show(ExceptData.InData.Options.GetCustomText(MessageType.mtSend_FailureMsg));
      }
    }

    /// <summary>
    /// True only when the user asked to send, at least one of the web or e-mail modes is
    /// configured, and DialogLauncher.CanSendAndSave allows it.
    /// </summary>
    private bool IsRequiredSendMessage()
    {
      return ExceptData.OutData.SendError
             && (ExceptData.InData.Options.WebSendMode != WebSendMode.wsmNoSend
                 || ExceptData.InData.Options.EMailSendMode != EmailSendMode.esmNoSend)
             && DialogLauncher.CanSendAndSave(ExceptData);
    }

    /// <summary>
    /// E-mail client mode on its own does not bring up the progress dialog; any web mode or any
    /// SMTP mode does.
    /// </summary>
    private bool IsRequiredShowSendDialog()
    {
      return ExceptData.OutData.SendError
             && (ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndShowSendDialog) != 0
             && (ExceptData.InData.Options.WebSendMode != WebSendMode.wsmNoSend
                 || (ExceptData.InData.Options.EMailSendMode != EmailSendMode.esmNoSend
                     && ExceptData.InData.Options.EMailSendMode != EmailSendMode.esmEmailClient));
    }

    /// <summary>
    /// Every log change below targets the newest entry at index Count - 1, and LogText is captured
    /// afterwards so the e-mail body includes these additions.
    /// </summary>
    private void ProcessOutData()
    {
      // The reproduce text becomes a section titled with the reproduce-dialog caption, holding one
      // field with an empty key.
      if (!string.IsNullOrEmpty(ExceptData.OutData.ReproduceText))
      {
        var main = new Dictionary<string, string>();
        main.Add(string.Empty, ExceptData.OutData.ReproduceText);
        ExceptData.InData.Log.AddNewSectionAndField(ExceptData.InData.Log.Count - 1,
                                                      ExceptData.InData.Options.GetCustomText(
                                                        MessageType.mtReproduceDialog_Caption), main);
      }
      if (!string.IsNullOrEmpty(ExceptData.OutData.UserEmail))
        ExceptData.InData.Log.SetSingleLineItemValue(string.Empty, ExceptData.OutData.UserEmail, ExceptData.InData.Log.Count - 1);
      var customDataFields = new FieldList();
      // Lets the host program fill custom fields through a callback; the section is added even
      // when the list comes back empty.
      ExceptionHandler.CallCustomDataRequest(customDataFields);
      ExceptData.InData.Log.AddNewSectionAndField(ExceptData.InData.Log.Count - 1,
                                                    ExceptData.InData.Options.GetCustomText(
                                                      MessageType.mtLog_CustInfoHeader), customDataFields);
      ExceptData.OutData.LogText = ExceptData.InData.Log.GetSingleLogText(ExceptData.InData.Log.Count - 1);
      SaveLogFile();
      // Runs before any send, because SendEmailMessage expands environment variables in the
      // subject and message, so placeholders there pick up the values set here.
      SetEnvironmentVariables();
      if (IsRequiredSendMessage())
      {
        // Cleared first, so files from an earlier call do not carry over; the host then adds its
        // own files through the callback.
        attachments.Clear();
        ExceptionHandler.CallAttachedFilesRequest(attachments);
        if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndSendEntireLog) != 0)
        {
          logFile = ExceptData.InData.Options.LogFileName();
        }
        else
        {
          // Without sndSendEntireLog, only the latest entry is saved to a temporary file in the
          // temp folder, named after the log file's base name; RunSendMessage deletes it after
          // sending.
          logFile = System.IO.Path.GetTempPath() +
                    System.IO.Path.GetFileNameWithoutExtension(ExceptData.InData.Options.LogFileName()) + RunTimeResource.el;
          ExceptData.InData.Log.SaveLatest(logFile);
        }
        attachments.Add(logFile);
        screenShotFile = string.Empty;
        // The screenshot is attached only when the user asked for it and the options allow it; it
        // is written as a temporary file.
        if (ExceptData.OutData.SendScreenshot &&
            (ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndSendScreenshot) != 0)
        {
          screenShotFile = System.IO.Path.GetTempPath() + RunTimeResource.png1;
          Screenshot.CapturedScreenshot.Save(screenShotFile);
          attachments.Add(screenShotFile);
        }
      }
      // Copies the newest log entry with surrounding whitespace trimmed; this happens whether or
      // not anything is sent.
      if (ExceptData.OutData.CopyToClipboard)
        System.Windows.Forms.Clipboard.SetText(ExceptData.InData.Log.GetItem(ExceptData.InData.Log.Count - 1).Trim());
    }

    private void SetEnvironmentVariables()
    {
      // The full log text can be longer than an environment variable may hold, which throws; the
      // failure is ignored so that the remaining variables still get set.
      try
      {
        System.Environment.SetEnvironmentVariable(RunTimeResource._BUGREPORT, ExceptData.InData.Log.Text);
      }
      catch { }
      System.Environment.SetEnvironmentVariable(RunTimeResource._EMD, SystemInfo.GetAssemblyDescription(ExceptData.InData.ExceptionAssembly));
      System.Environment.SetEnvironmentVariable(RunTimeResource._EMN, SystemInfo.GetAssemblyName(ExceptData.InData.ExceptionAssembly));
      System.Environment.SetEnvironmentVariable(RunTimeResource._EMV, SystemInfo.GetExceptionModuleVersion(ExceptData));
      System.Environment.SetEnvironmentVariable(RunTimeResource._EM, ExceptData.InData.ErrorMessage);
      System.Environment.SetEnvironmentVariable(RunTimeResource._LB, System.Environment.NewLine);
      var descriptionAttribute = (System.Reflection.AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute));
      System.Environment.SetEnvironmentVariable(RunTimeResource._MMD, descriptionAttribute.Description);
      // Keeps only the text after the last occurrence of the separator resource; if it is not
      // found, LastIndexOf gives -1 and the whole path is kept.
      System.Environment.SetEnvironmentVariable(RunTimeResource._MMN, System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf(RunTimeResource.regex1) + 1));
      System.Environment.SetEnvironmentVariable(RunTimeResource._MMV, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
    }

    /// <summary>
    /// Builds the archive entry name from the file name alone, then inserts suffixes before the
    /// extension. For example, with both flags set, "app.el" becomes "app", separator, machine
    /// name, separator, current date, ".el", because the machine name is added first.
    /// </summary>
    private string SingleZipFileName(string fileName)
    {
      var result = System.IO.Path.GetFileName(fileName);
      if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndAddComputerNameInFileName) != 0)
        result = System.IO.Path.GetFileNameWithoutExtension(result) + RunTimeResource.sign1 + SystemInfo.GetMachineName() +
                 System.IO.Path.GetExtension(result);
      if ((ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndAddDateInFileName) != 0)
        result = System.IO.Path.GetFileNameWithoutExtension(result) + RunTimeResource.sign1 + System.DateTime.Now.ToString(RunTimeResource.date) +
                 System.IO.Path.GetExtension(result);
      return result;
    }

    /// <summary>
    /// Writes every file in filesToAdd as a flat entry named by SingleZipFileName, so two files
    /// that map to the same name would produce duplicate entries.
    /// </summary>
    public void CreateZipFile(string zipFilePath, string password, StringList filesToAdd)
    {
      var oZipStream = new ZipOutputStream(System.IO.File.Create(zipFilePath));
      // SharpZipLib levels run from 0 (store) to 9 (best); 6 balances speed and size.
      oZipStream.SetLevel(6);
      // An empty password leaves the archive unencrypted.
      oZipStream.Password = password;

      // One 256 KiB buffer is reused for all files, so memory use stays the same whatever the file
      // sizes.
      byte[] bBuffer = new byte[256 * 1024];
      foreach (var fileName in filesToAdd)
      {
        var oZipEntry = new ZipEntry(SingleZipFileName(fileName));
        oZipEntry.DateTime = System.DateTime.Now;
        oZipStream.PutNextEntry(oZipEntry);
        var oFileStream = System.IO.File.OpenRead(fileName);
        int iBytesRead = 1;
        // Starts at 1 so the loop runs at least once, and stops when Read returns 0 at end of
        // file; the last Write then copies zero bytes.
        while (iBytesRead > 0)
        {
          iBytesRead = oFileStream.Read(bBuffer, 0, bBuffer.Length);
          oZipStream.Write(bBuffer, 0, iBytesRead);
        }
        oFileStream.Close();
      }
      // PutNextEntry finishes the previous entry on its own, so only the last entry needs to be
      // closed here.
      oZipStream.CloseEntry();
      oZipStream.IsStreamOwner = true; // Makes the Close also Close the underlying stream
      oZipStream.Close();
    }

    /// <summary>
    /// Files from the AttachedFiles option are split on two separators with empty pieces dropped,
    /// and each piece is trimmed; paths that do not exist are skipped silently.
    /// </summary>
    private void ZipAttachedFiles()
    {
      string[] splitString = { RunTimeResource.sign2, RunTimeResource.sign3 };
      string[] attachedFiles = ExceptData.InData.Options.AttachedFiles.Split(splitString, System.StringSplitOptions.RemoveEmptyEntries);
      foreach (string file in attachedFiles)
      {
        string fileTrim = file.Trim();
        if (System.IO.File.Exists(fileTrim))
          attachments.Add(fileTrim);
      }

      zipFile = System.IO.Path.GetTempPath() + RunTimeResource.zip1;

      CreateZipFile(zipFile, ExceptData.InData.Options.ZipPassword, attachments);
      // From here on the list holds only the archive, which is what the e-mail and HTTP/FTP
      // uploads send; the bug-tracker modes receive zipFile directly.
      attachments.Clear();
      attachments.Add(zipFile);
    }

    /// <summary>
    /// Returns false when saving is not allowed or a notify handler vetoes it. On an exception, the
    /// error handler may ask for a retry, which calls this method again; otherwise the result is
    /// false.
    /// </summary>
    private bool SaveLogFile()
    {
      if (!DialogLauncher.CanSendAndSave(ExceptData))
        return false;
      if (!ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSavingLogFile))
        return false;
      try
      {
        // The atSavedLogFile notification is raised even when the SaveLogFile option is off and
        // nothing was written.
        if (ExceptData.InData.Options.SaveLogFile)
          ExceptData.InData.Log.Save();
        ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSavedLogFile);
        return true;
      }
      catch
      {
        if (ExceptionHandler.CallExceptionErrorNotify(EurekaActionType.atSavingLogFile))
          return SaveLogFile();
      }
      return false;
    }

    /// <summary>
    /// Uploads according to WebSendMode and returns srAbort when web sending is off or vetoed,
    /// srSent on success, and srError otherwise. On failure, the error handler may trigger a full
    /// recursive retry, which redoes the proxy setup and field callbacks.
    /// </summary>
    private SendMsgResult SendWebMessage(out string resultMsg, out HttpResponse response)
    {
      // The out values are set first so that the early abort returns still give defined results.
      resultMsg = string.Empty;
      response = default(HttpResponse);
      if (ExceptData.InData.Options.WebSendMode == WebSendMode.wsmNoSend)
        return SendMsgResult.srAbort;
      if (!ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSendingWebMessage))
        return SendMsgResult.srAbort;

      var customWebFields = new FieldList();
      ExceptionHandler.CallCustomWebFieldsRequest(customWebFields);
      string protocol = string.Empty, RemoteServer = string.Empty, PostScript = string.Empty;
      resultMsg = string.Empty;
      int RemotePort = 0;
      
      WebTools.ElaborateUrl(ExceptData.InData.Options.WebURL, ref protocol, ref protocol, ref protocol, ref RemoteServer, ref PostScript, ref RemotePort);

      response = default(HttpResponse);
      string strProxyAddress = null;
      // A port of 0 falls back to 80. Proxy credentials are set when either the user ID or the
      // password is non-empty. The formatted proxy address is only passed on to the bug-tracker
      // modes.
      if (!string.IsNullOrEmpty(ExceptData.InData.Options.ProxyURL))
      {
        var proxyPort = ExceptData.InData.Options.ProxyPort != 0 ? ExceptData.InData.Options.ProxyPort : 80;
        WebTools.SetProxyServer(ExceptData.InData.Options.ProxyURL, proxyPort);
        strProxyAddress = string.Format(RunTimeResource.zeroOne, ExceptData.InData.Options.ProxyURL, proxyPort);
        if (ExceptData.InData.Options.ProxyUserID != string.Empty ||
            ExceptData.InData.Options.ProxyPassword != string.Empty)
          WebTools.SetProxyAuthenticationData(ExceptData.InData.Options.ProxyUserID, ExceptData.InData.Options.ProxyPassword);
      }
      bool bOk = true;
      SendResult sendResult = SendResult.OK;
      // Bare file names, one per attachment in the same order, used as the upload names.
      var attachmentNamesList = new List<string>();
      for (int i = 0; i < attachments.Count; i++)
      {
        attachmentNamesList.Add(System.IO.Path.GetFileName(attachments[i]));
      }

      // HTTP and HTTPS differ only in the secure flag. FTP counts as success with either CommandOK
      // or FileActionOK. The tracker modes report through sendResult instead of bOk.
      switch (ExceptData.InData.Options.WebSendMode)
      {
        case WebSendMode.wsmHTTP:
          bOk = WebTools.HttpUploadFiles(RemoteServer, PostScript, ExceptData.InData.Options.WebUserID, ExceptData.InData.Options.WebPassword,
                                         ExceptData.InData.Options.WebPort, false, attachments, attachmentNamesList,
                                         customWebFields, SetSendState, ref resultMsg) == System.Net.HttpStatusCode.OK;
          break;
        case WebSendMode.wsmHTTPS:
          bOk = WebTools.HttpUploadFiles(RemoteServer, PostScript, ExceptData.InData.Options.WebUserID, ExceptData.InData.Options.WebPassword,
                                         ExceptData.InData.Options.WebPort, true, attachments, attachmentNamesList,
                                         customWebFields, SetSendState, ref resultMsg) == System.Net.HttpStatusCode.OK;
          break;
        case WebSendMode.wsmFTP:
          var ftpstatus = WebTools.FtpUploadFiles(RemoteServer, PostScript, ExceptData.InData.Options.WebUserID, ExceptData.InData.Options.WebPassword,
                                                  ExceptData.InData.Options.WebPort, false, attachments, attachmentNamesList,
                                                  customWebFields, SetSendState, ref resultMsg);
          if (ftpstatus != System.Net.FtpStatusCode.CommandOK && ftpstatus != System.Net.FtpStatusCode.FileActionOK)
            bOk = false;
          break;
        case WebSendMode.wsmBugZilla:
          sendResult = new HttpBugzillaSendReport<HttpConnection>(indicator).PostBug(SystemInfo.GetProgramVersion(), ExceptData.InData.Error.GetType().ToString(), ExceptData.InData.ErrorMessage, ExceptData.InData.BugID,
                          ExceptData.InData.Options.WebURL, strProxyAddress, ExceptData.InData.Options.TrakerUserID, ExceptData.InData.Options.TrakerPassword, ExceptData.InData.Options.TrakerProject,
                          ExceptData.InData.Options.TrakerCategory, ExceptData.InData.Options.TrakerAssignTo, zipFile, customWebFields, ref response, ExceptData);
          break;
        case WebSendMode.wsmFogBugz:
          sendResult = new HttpFogBugzSendReport<HttpConnection>(indicator).PostBug(SystemInfo.GetProgramVersion(), ExceptData.InData.Error.GetType().ToString(), ExceptData.InData.ErrorMessage, ExceptData.InData.BugID,
                          ExceptData.InData.Options.WebURL, strProxyAddress, ExceptData.InData.Options.TrakerUserID, ExceptData.InData.Options.TrakerPassword, ExceptData.InData.Options.TrakerProject,
                          ExceptData.InData.Options.TrakerCategory, ExceptData.InData.Options.TrakerAssignTo, zipFile, customWebFields, ref response, ExceptData);
          break;
        case WebSendMode.wsmMantis:
          sendResult = new HttpMantisSendReport<HttpConnection>(indicator).PostBug(SystemInfo.GetProgramVersion(), ExceptData.InData.Error.GetType().ToString(), ExceptData.InData.ErrorMessage, ExceptData.InData.BugID,
                          ExceptData.InData.Options.WebURL, strProxyAddress, ExceptData.InData.Options.TrakerUserID, ExceptData.InData.Options.TrakerPassword, ExceptData.InData.Options.TrakerProject,
                          ExceptData.InData.Options.TrakerCategory, ExceptData.InData.Options.TrakerAssignTo, zipFile, customWebFields, ref response, ExceptData);
          break;
      }
      // For the HTTP and FTP modes sendResult stays OK, so bOk alone decides. For tracker modes,
      // any SendResult value ordered up to and including Duplicate counts as success.
      bOk = bOk && sendResult <= SendResult.Duplicate;
      if (!bOk)
      {
        if (ExceptionHandler.CallExceptionErrorNotify(EurekaActionType.atSendingWebMessage))
          return SendWebMessage(out resultMsg, out response);
      }
      // Raised after a failure that was not retried as well, so handlers see it once a send
      // attempt has finished, whatever the outcome.
      ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSentWebMessage);
      return bOk ? SendMsgResult.srSent : SendMsgResult.srError;
    }

    /// <summary>
    /// Follows the same abort, retry and notify pattern as SendWebMessage, driven by EMailSendMode.
    /// </summary>
    private SendMsgResult SendEmailMessage()
    {
      if (ExceptData.InData.Options.EMailSendMode == EmailSendMode.esmNoSend)
        return SendMsgResult.srAbort;
      if (!ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSendingEmail))
        return SendMsgResult.srAbort;
      var emailAddresses = ExceptData.InData.Options.EMailAddresses;
      // Placeholders such as the variables set in SetEnvironmentVariables are filled in here, for
      // the mail client path and the body passed to SMTP.
      var emailTopic = System.Environment.ExpandEnvironmentVariables(ExceptData.InData.Options.EMailSubject);
      var emailMessage = System.Environment.ExpandEnvironmentVariables(ExceptData.InData.Options.EMailMessage);
      // The log text is appended after two line breaks, which leaves one blank line between the
      // message and the log.
      if (ExceptData.InData.Options.AppendLogs)
        emailMessage = emailMessage + System.Environment.NewLine + System.Environment.NewLine + ExceptData.OutData.LogText;

      bool bOk = true;
      switch (ExceptData.InData.Options.EMailSendMode)
      {
        // Tries the mail client interface with the attachments first and falls back to a mailto
        // message, which carries no attachments, only when that fails.
        case EmailSendMode.esmEmailClient:
          if (!EurekaSendEmail.MapiSendMail(emailAddresses, emailTopic, emailMessage, null, attachments, (ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndShowSendDialog) != 0))
            bOk = EurekaSendEmail.MailToSendMail(emailAddresses, emailTopic, emailMessage);
          break;
        case EmailSendMode.esmSMTPClient:
          bOk = smtpSend(emailMessage, false, false);
          break;
        case EmailSendMode.esmSMTPSSLClient:
          bOk = smtpSend(emailMessage, false, true);
          break;
        case EmailSendMode.esmSMTPServer:
          bOk = smtpSend(emailMessage, true, false);
          break;
      }
      if (!bOk)
      {
        if (ExceptionHandler.CallExceptionErrorNotify(EurekaActionType.atSendingEmail))
          return SendEmailMessage();
      }
      ExceptionHandler.CallExceptionActionNotifyEvent(EurekaActionType.atSentEmail);
      return bOk ? SendMsgResult.srSent : SendMsgResult.srError;
    }

    /// <summary>
    /// The server flag selects the direct-server path; otherwise the configured SMTP host is used,
    /// with or without SSL.
    /// </summary>
    private bool smtpSend(string message, bool server, bool useSSL)
    {
      if (!server)
      {
        return sendSmtpClient(message, _smtp, useSSL);
      }
      return sendSmtpServer(message, _smtp);
    }

    /// <summary>
    /// Runs on its own thread and owns the dialog. It wires the dialog to this class's events and
    /// to the Smtp events, so both web upload progress (through SetSendState) and SMTP progress
    /// reach it.
    /// </summary>
    private void CreateSendDialog()
    {
      indicator = new SendDialog(ExceptData);
      StatusChanged += indicator.onStatusChanged;
      DataSent += indicator.onDataSent;
      _smtp.StatusChanged += indicator.onStatusChanged;
      _smtp.DataSent += indicator.onDataSent;
      indicator.Text = ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Caption);
      var sendSeparate = RunOnSeparatedThread();

      // In separate-thread mode the dialog becomes a small tool window placed in the bottom-right
      // corner of the working area.
      if (sendSeparate)
      {
        indicator.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        var wRect = System.Windows.Forms.Screen.GetWorkingArea(indicator);
        indicator.Left = wRect.Right - indicator.Width;
        indicator.Top = wRect.Bottom - indicator.Height;
      }
      // Blocks this thread in the dialog's message loop until RunSendMessage closes the dialog.
      System.Windows.Forms.Application.Run(indicator);
    }

    /// <summary>
    /// True for web-hosted runs or when sndSendInSeparatedThread is set; it decides only how the
    /// dialog looks and where it sits.
    /// </summary>
    private bool RunOnSeparatedThread()
    {
      return ExceptData.InData.IsWeb || (ExceptData.InData.Options.CommonSendOptions & CommonSendOptions.sndSendInSeparatedThread) != 0;
    }

    /// <summary>
    /// The sender is the user's e-mail when one was entered, else the configured SMTPFrom; the
    /// host, port and credentials come from the options.
    /// </summary>
    private bool sendSmtpClient(string message, Smtp _smtp, bool useSSL)
    {
      var from = string.IsNullOrEmpty(ExceptData.OutData.UserEmail) ? ExceptData.InData.Options.SMTPFrom : ExceptData.OutData.UserEmail;
      string host = ExceptData.InData.Options.SMTPHost;
      string password = ExceptData.InData.Options.SMTPPassword;
      int port = ExceptData.InData.Options.SMTPPort;
      string user = ExceptData.InData.Options.SMTPUserID;
      return EurekaSendEmail.SmtpSendMail(false, System.Environment.UserName, from, host, port, user, password,
                                        ExceptData.InData.Options.EMailAddresses, ExceptData.InData.Options.EMailSubject, message, null, attachments, null,
                                        useSSL, _smtp, ExceptData);
    }

    /// <summary>
    /// Sends through port 25 with no host or credentials given, and never uses SSL.
    /// </summary>
    private bool sendSmtpServer(string message, Smtp _smtp)
    {
      var from = string.IsNullOrEmpty(ExceptData.OutData.UserEmail) ? ExceptData.InData.Options.SMTPFrom : ExceptData.OutData.UserEmail;
      return EurekaSendEmail.SmtpSendMail(true, System.Environment.UserName, from, null, 25, null, null, ExceptData.InData.Options.EMailAddresses,
                                        ExceptData.InData.Options.EMailSubject, message, null, attachments, null, false, _smtp, ExceptData);
    }

    /// <summary>
    /// Maps the three known states to the configured texts; any other value shows its enum name.
    /// </summary>
    private string ConnectionTypeToString(ConnectionType connectionType)
    {
      switch (connectionType)
      {
        case ConnectionType.Connected:
          return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connected);
        case ConnectionType.Connection:
          return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Connecting);
        case ConnectionType.Sending:
          return ExceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Sending);
        default:
          return connectionType.ToString();
      }
    }
    /// <summary>
    /// Callback passed to the upload routines. It raises the status event and a percentage, for
    /// example 512 of 2048 bytes gives round(100 * 512 / 2048) = 25.
    /// </summary>
    private void SetSendState(ConnectionType connectionType, long totalSize, long bytesSent)
    {
      // Each event is copied to a local first, so an unsubscribe on the dialog thread between the
      // null check and the call cannot cause a null call.
      var statusChanged = StatusChanged;
      if (statusChanged != null)
        statusChanged(this, new StatusChangedEventArgs(ConnectionTypeToString(connectionType)));
      var dataSent = DataSent;
      if (dataSent != null)
        dataSent(this, new ProgressBarEventArgs((int)System.Math.Round((100.0 * bytesSent) / totalSize)));
    }
  }

}
