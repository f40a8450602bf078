/*
 * Edits the SMTP account, recipients and notification type used for a scheduled task's email. On
 * construction the fields are filled from the task's or group's own account info, or else from the
 * global settings. Any edit sets a dirty flag, and OK copies the fields back into the task's
 * account info only when that flag is set. A test button checks the required fields and sends one
 * message synchronously with the entered server, port and credentials, reporting success or
 * failure in a message box. Localized labels and the F1 help binding are applied once the window
 * has loaded.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.HART;
using SOLRELIO.Windows;
using SOLRELIO.DortaTro.WPFCore;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Windows.Documents;


namespace MVScheduler
{  
    /// <summary>
    /// Interaction logic for EmailNotification.xaml
    /// </summary>
    public partial class EmailNotification : Window
    {
        /// <summary>
        /// Set by the text, password and radio-button change handlers; BtnOK_Click saves only when
        /// it is true, so OK with no edits leaves the task untouched.
        /// </summary>
        bool IsDirty;
        MeterVerificationTaskDefinition _MVTask;
        string _MsgBoxTitle;
        /// <summary>
        /// Prefers the task's own email account info and falls back to the global settings when the
        /// task has none; edits go into mvtask's account info, which OK creates if it is still
        /// null.
        /// </summary>
        public EmailNotification(ref MeterVerificationTaskDefinition mvtask)
        {
            InitializeComponent();
            _MVTask = mvtask;
            _MsgBoxTitle = Global.GetString("MVSchedulerTitle");
            
            if (_MVTask.MeterVerificationEmailAccountInfo != null)
            {
                SetEmailSettings(_MVTask.MeterVerificationEmailAccountInfo);
            }
            else
            {
                GlobalSettingsDefinition globalSettings = Global.GetGlobalSettings();
                if (globalSettings.MeterVerificationEmailAccountInfo != null)
                {
                    SetEmailSettings(globalSettings.MeterVerificationEmailAccountInfo);
                    // Cleared after showing global settings so that OK without further edits does
                    // not copy them into the task.
                    IsDirty = false;
                }
            }
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico"));
            // The help binding and the labels are applied in the Loaded handler rather than here.
            Loaded += new RoutedEventHandler(EmailNotification_Loaded);
        }

        void EmailNotification_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds ApplicationCommands.Help, which WPF maps to F1, on this window so HelpExecuted
            // opens this dialog's help topic.
            CommandBinding binding = new CommandBinding((ICommand)System.Windows.Input.ApplicationCommands.Help);
            binding.CanExecute += this.CanHelpExecute;
            binding.Executed += this.HelpExecuted;
            this.CommandBindings.Add(binding);
            ApplyLabels();
        }

        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Help is always available in this dialog.
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string strPath = SnapOnApplication.GetAbsoultePath(@"\GalravioMvScheduler.chm");
            // Opens the scheduler help file at the email notification topic, with no parent
            // control.
            System.Windows.Forms.Help.ShowHelp(null, strPath, "SpecifyingEmailNotificationParameters.htm");
        }
        /// <summary>
        /// Replaces the text of each label, group header, radio button and button with its
        /// localized string, looked up by resource key.
        /// </summary>
        void ApplyLabels()
        {
            EmailNotificationWindow.Title = Global.GetString("EmailNotificationWinTitle");
            gbSendingAcc.Header = Global.GetString("SendingAccount");
            gpSMTPServer.Header = Global.GetString("SMTPServerGroup");
            tbAccName.Text = Global.GetString("AccountName");
            tbEmailAddress.Text = Global.GetString("EmailAddress");
            tbPwd.Text = Global.GetString("Password");
            tbOutgoingMailServer.Text = Global.GetString("OutgoingMailServer");
            tbPort.Text = Global.GetString("Port");
            tbDefaultText.Text = Global.GetString("DefaultSMTPPort");
            gbRecipients.Header = Global.GetString("Recipients");
            tbTo.Text = Global.GetString("To");
            tbCC.Text = Global.GetString("Cc");
            gbNotificationType.Header = Global.GetString("NotificationType");
            RbtnAllResult.Content = Global.GetString("AllResult");
            RbtnFailAbort.Content = Global.GetString("FailedAbortResult");
            btnTestAccSet.Content = Global.GetString("TestAccSetting");
            btnOk.Content = Global.GetString("res_Ok");
            btnClose.Content = Global.GetString("res_Cancel");
        }

        /// <summary>
        /// Reads initial values from the group task's account info, or the global settings, but
        /// like the other constructor writes edits into mvTask. It sets neither the message-box
        /// title nor the window icon.
        /// </summary>
        public EmailNotification(MeterVerificationGroupTaskDefinition mvGrpTask, ref MeterVerificationTaskDefinition mvTask)
		{
            InitializeComponent();
            _MVTask = mvTask;
            if (mvGrpTask.MeterVerificationEmailAccountInfo != null)
            {
                SetEmailSettings(mvGrpTask.MeterVerificationEmailAccountInfo);
            }
            else
            {
                GlobalSettingsDefinition globalSettings = Global.GetGlobalSettings();
                if (globalSettings.MeterVerificationEmailAccountInfo != null)
                {
                    SetEmailSettings(globalSettings.MeterVerificationEmailAccountInfo);
                    IsDirty = false;
                }
            }
            Loaded += new RoutedEventHandler(EmailNotification_Loaded);
		}

        /// <summary>
        /// Copies stored settings into the controls. Null or empty strings leave a control's
        /// current text as it is, while the port is always written, so a stored 0 shows as "0". The
        /// password is Base64-decoded here and re-encoded by BtnOK_Click.
        /// </summary>
        private void SetEmailSettings(MeterVerificationEmailAccountInfo emailAccountInfo)
        {
            if (!string.IsNullOrEmpty(emailAccountInfo.AccountName))
            {
                TxtAccName.Text = emailAccountInfo.AccountName;
            }
            if (!string.IsNullOrEmpty(emailAccountInfo.EmailAddress))
            {
                TxtEmailAddress.Text = emailAccountInfo.EmailAddress;
            }
            if (!string.IsNullOrEmpty(emailAccountInfo.SMTPServerName))
            {
                TxtOutgngMailSvr.Text = emailAccountInfo.SMTPServerName;
            }
            if (!string.IsNullOrEmpty(emailAccountInfo.Password))
            {
                TxtPassWrd.Password = Global.Base64Decode(emailAccountInfo.Password);
            }
            TxtPort.Text = emailAccountInfo.PortNumber.ToString();
            if (!string.IsNullOrEmpty(emailAccountInfo.ToList))
            {
                TxtTO.Text = emailAccountInfo.ToList;
            }
            if (!string.IsNullOrEmpty(emailAccountInfo.CcList))
            {
                TxtCC.Text = emailAccountInfo.CcList;
            }
            // NotificationType 0 selects all results; any other value, e.g. 2, gives no = 1 and
            // selects the failed/aborted option.
            int value = emailAccountInfo.NotificationType;
            int no = 1;
            if (value == 0)
                no = 0;
            RbtnAllResult.IsChecked = !Convert.ToBoolean(no);
            RbtnFailAbort.IsChecked = Convert.ToBoolean(no);
        }

        /// <summary>
        /// Clicks the ok button.
        /// Save to _MVTask
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // No edits since loading: close without touching the task.
            if (!IsDirty)
            {
				
                this.Close();
                return;
            }

            if (_MVTask.MeterVerificationEmailAccountInfo == null)
                _MVTask.MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo();
            // A port that fails to parse, such as an empty box or a number too large for int, is
            // stored as 0.
            int nPortNumber = 0;
            int.TryParse(TxtPort.Text, out nPortNumber);
            _MVTask.MeterVerificationEmailAccountInfo.PortNumber = nPortNumber;
            _MVTask.MeterVerificationEmailAccountInfo.AccountName = TxtAccName.Text;
            _MVTask.MeterVerificationEmailAccountInfo.EmailAddress = TxtEmailAddress.Text;
            _MVTask.MeterVerificationEmailAccountInfo.SMTPServerName = TxtOutgngMailSvr.Text;
            // Stored Base64-encoded, the form SetEmailSettings decodes.
            _MVTask.MeterVerificationEmailAccountInfo.Password = Global.Base64Encode(TxtPassWrd.Password);
            _MVTask.MeterVerificationEmailAccountInfo.PortNumber = nPortNumber;
            _MVTask.MeterVerificationEmailAccountInfo.ToList = TxtTO.Text;
            _MVTask.MeterVerificationEmailAccountInfo.CcList = TxtCC.Text;
            // 0 when all-results is checked, otherwise 1, matching the mapping in
            // SetEmailSettings.
            _MVTask.MeterVerificationEmailAccountInfo.NotificationType = (RbtnAllResult.IsChecked == true) ? 0 : 1;
	
            this.Close();
			
        }
		
        /// <summary>
        /// Gets the email address list.
        /// </summary>
        /// <param name="emailaddres">The emailaddres.</param>
        /// <returns></returns>
        private List<string> GetEmailAddressList(string emailaddres)
        {
			List<string> oList = new List<string>();
			
			// Splits on ';' by scanning. For "a;b" the loop adds "a" and leaves start = 2, then
			// the tail "b" is added. With no ';' start stays 0 and the whole string is the only
			// entry. A trailing ';', as in "a;", adds an empty last entry.
			int start = 0;
			int end = 0;
			while ((end = emailaddres.IndexOf(';', start)) != -1)
			{
			    oList.Add(emailaddres.Substring(start, end - start)); // Add to list.
			    start = end + 1;
			}
			if(start==0)
			{
			    oList.Add(emailaddres);
			}
			if (start != 0)
			{
			    oList.Add(emailaddres.Substring(start)); // Add to list.
			}
			return oList; 
        }

        /// <summary>
        /// Buttons the test acc setting_ click.
        /// Send a test message to the designated recipients using the user specified SMTP Server, port, login User and Password.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnTestAccSettings_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first empty required field; the port is checked only for being
            // non-empty.
            if(!ValidateControls())
                return;
			
			// The wait cursor covers the blocking Send below, and the finally block restores the
			// arrow whatever the outcome.
			this.Cursor = Cursors.Wait;
            int nPortNumber = 0;
            int.TryParse(TxtPort.Text, out nPortNumber);
		
			
			try
			{
			    string subject = Global.ResourceProvider.GetString("MVEmailTestMessage");
			    string body = Global.ResourceProvider.GetString("MVEmailTestMessageBody");
			    
			    System.Net.Mail.MailMessage testMailMessage = new System.Net.Mail.MailMessage();
			    testMailMessage.Subject = subject;
			    testMailMessage.Body = body;
			    
			    // Recipients are separated by ';', and each piece is added as typed, without
			    // trimming.
			    string[] toList = TxtTO.Text.Split(';');
			    foreach(string to in toList)
			    {
			        testMailMessage.To.Add(to);
			    }
			
			    // CC is optional and is only parsed when present.
			    if (!string.IsNullOrEmpty(TxtCC.Text))
			    {
			        string[] ccList = TxtCC.Text.Split(';');
			        foreach (string cc in ccList) 
			        {
			            testMailMessage.CC.Add(cc);
			        }
			    }
			
			    testMailMessage.From = new System.Net.Mail.MailAddress(TxtEmailAddress.Text);
			
			    System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
			    smtpClient.Host = TxtOutgngMailSvr.Text;
			    smtpClient.Port = nPortNumber;
			    smtpClient.UseDefaultCredentials = false;
			    // Logs in with the sender address as the user name, not the account name.
			    System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(TxtEmailAddress.Text, TxtPassWrd.Password);
			    smtpClient.Credentials = credentials;
			    // The timeout is in milliseconds, so 180000 ms is 3 minutes, during which this UI
			    // thread is blocked in Send.
			    smtpClient.Timeout = 180000;//3 min
			    smtpClient.Send(testMailMessage);
			
			    DPIMessageBox.Show(Global.GetString("EmailSentSuccessfully"), Global.GetString("TestEmailTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);			
			}
			catch (Exception)
			{
			    // Any exception, including a malformed address rejected while building the
			    // message, shows the same failure message with no details.
			    DPIMessageBox.Show(Global.GetString("EmailFailedToSend"), Global.GetString("TestEmailTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);			
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
        }

        /// <summary>
        /// Checks required fields in display order and shows a message for the first empty one; CC
        /// is the only text field left optional.
        /// </summary>
        private bool ValidateControls()
        {
            if (string.IsNullOrEmpty(TxtAccName.Text))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterAccName"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(TxtEmailAddress.Text))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterEmailAddress"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            if (string.IsNullOrEmpty(TxtOutgngMailSvr.Text))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterOutgoingEmailserver"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            if (string.IsNullOrEmpty(TxtPassWrd.Password))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterPassowrd"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            if (string.IsNullOrEmpty(TxtPort.Text))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterPortNumber"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            if (string.IsNullOrEmpty(TxtTO.Text))
            {
                DPIMessageBox.Show(Global.GetString("PleaseEnterToAddress"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// These change handlers only mark the dialog dirty; nothing is saved until BtnOK_Click.
        /// </summary>
        private void editControlTextChanged(object sender, TextChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Cancel closes without saving, whatever IsDirty holds.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void password_Changed(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Blocks any typed text containing a non-digit and shows an error, e.g. "8a" matches
        /// "[^0-9]+" and is rejected, while digit-only input reaches the box.
        /// </summary>
        private void TxtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            if (e.Handled)
                DPIMessageBox.Show(Global.GetString("EnterNumberOnlyMsg"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
        }
    }
}
