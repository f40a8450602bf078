/*
 * Dialog that edits a meter verification task's customer details: instrument owner, company,
 * contact name and telephone. Each constructor fills the four text boxes from a source record and
 * falls back to the global settings when that record has none. It also keeps the task that edits
 * are written into. Typing sets IsDirty through the text-changed handler. OK copies the boxes back
 * into the task only when that flag is set, Cancel just closes, and the Help command opens the
 * scheduler's help file at the customer information topic.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Data;
using System.Windows.Controls;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro;
using SOLRELIO.Windows;
using SOLRELIO.Common;

namespace MVScheduler
{
    public partial class CustomInformation : Window
    {
        /// <summary>
        /// Set by Control_TextChanged on any edit and read by BtnOk_Click to decide whether the
        /// task is written; the global-defaults branches clear it after filling the boxes.
        /// </summary>
        private bool IsDirty;
        /// <summary>
        /// Task that BtnOk_Click writes into; in the group constructor this differs from the record
        /// the boxes were filled from.
        /// </summary>
        private MeterVerificationTaskDefinition _MVTask;
        
       
        #region CONSTRUCTORS
        /// <summary>
        /// Fills the boxes from the task's own customer info, otherwise from the global settings;
        /// if neither holds info the boxes keep their initial content.
        /// </summary>
        public CustomInformation(ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();

            _MVTask = mvTask;

            if (_MVTask.MeterVerificationCustomerInfo != null)
            {
                TxtOwnerName.Text = _MVTask.MeterVerificationCustomerInfo.InstrumentOwner;
                TxtCompany.Text = _MVTask.MeterVerificationCustomerInfo.CompanyName;
                TxtContact.Text = _MVTask.MeterVerificationCustomerInfo.ContactName;
                TxtTelephone.Text = _MVTask.MeterVerificationCustomerInfo.ContactNumber;
            }
            else
            {
                //default to GlobalSettings custmorInfo data
                GlobalSettingsDefinition gs = Global.GetGlobalSettings();

                if (gs.MeterVerificationCustomerInfo != null)
                {
                    TxtOwnerName.Text = gs.MeterVerificationCustomerInfo.InstrumentOwner;
                    TxtCompany.Text = gs.MeterVerificationCustomerInfo.CompanyName;
                    TxtContact.Text = gs.MeterVerificationCustomerInfo.ContactName;
                    TxtTelephone.Text = gs.MeterVerificationCustomerInfo.ContactNumber;

                    //reset the IsDirty flag that got set when the sketchflow sample loaded
                    IsDirty = false;
                }

            }


            // Only this constructor sets the window icon.
            Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico", UriKind.Absolute));
        }

        #endregion

        #region WINDOW COMMANDS

        /// <summary>
        /// Binds the Help command to this window and applies the localized labels, which the
        /// single-task constructor does not do itself.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CommandBinding helpCommand = new CommandBinding(ApplicationCommands.Help);
            helpCommand.CanExecute += new CanExecuteRoutedEventHandler(this.CanHelpExecute);
            helpCommand.Executed += new ExecutedRoutedEventHandler(this.HelpExecuted);
            this.CommandBindings.Add(helpCommand);
            ApplyLabels();
        }

        private void CustomInformation_Loaded(object sender, RoutedEventArgs e)
        { }
        
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Help is always enabled, whatever the dialog's state.
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string helpFileName = SnapOnApplication.GetAbsoultePath("\\GalravioMvScheduler.chm");
            System.Windows.Forms.Help.ShowHelp(null, helpFileName, "SpecifyingCustomerInformation.htm");

        }

        #endregion

        /// <summary>
        /// Pre-fills from the group task's customer info, or from the global settings, but OK saves
        /// into mvTask, so a single task can start from its group's details.
        /// </summary>
        public CustomInformation(MeterVerificationGroupTaskDefinition mvGrpTask, ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();

            _MVTask = mvTask;
            

            if (mvGrpTask.MeterVerificationCustomerInfo != null)
            {
                TxtOwnerName.Text = mvGrpTask.MeterVerificationCustomerInfo.InstrumentOwner;
                TxtCompany.Text = mvGrpTask.MeterVerificationCustomerInfo.CompanyName;
                TxtContact.Text = mvGrpTask.MeterVerificationCustomerInfo.ContactName;
                TxtTelephone.Text = mvGrpTask.MeterVerificationCustomerInfo.ContactNumber;
            }
            else
            {
                GlobalSettingsDefinition gs = Global.GetGlobalSettings();

                if (gs.MeterVerificationCustomerInfo != null)
                {
                    TxtOwnerName.Text = gs.MeterVerificationCustomerInfo.InstrumentOwner;
                    TxtCompany.Text = gs.MeterVerificationCustomerInfo.CompanyName;
                    TxtContact.Text = gs.MeterVerificationCustomerInfo.ContactName;
                    TxtTelephone.Text = gs.MeterVerificationCustomerInfo.ContactNumber;

                    //reset the IsDirty flag that got set when the sketchflow sample loaded
                    IsDirty = false;
                }
            }
            
            ApplyLabels();
        }

        #region Form Button Events

        /// <summary>
        /// Sets the window title and every caption from the localized string table by key.
        /// </summary>
        private void ApplyLabels()
        {
            CustomerInfoWindow.Title = Global.GetString("Customer_Info");
            tbInstrOwner.Text = Global.GetString("Instrument_Owner");
            tbCompany.Text = Global.GetString("Company_label");
            tbContactName.Text = Global.GetString("Contact_Name");
            tbTelephone.Text = Global.GetString("Telephone_label");
            btnOk.Content = Global.GetString("res_Ok");
            btnCancel.Content = Global.GetString("res_Cancel");
        }
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no edits the task is left untouched, so a task without customer info stays
            // without it even when defaults were shown in the boxes.
            if (!IsDirty)
            {
                Close();
                return;
            }
            
            // The record is created on the first save so that the four assignments below have a
            // target.
            if (_MVTask.MeterVerificationCustomerInfo == null)
            {
                _MVTask.MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo();
            }

            _MVTask.MeterVerificationCustomerInfo.InstrumentOwner = TxtOwnerName.Text;
            _MVTask.MeterVerificationCustomerInfo.CompanyName = TxtCompany.Text;
            _MVTask.MeterVerificationCustomerInfo.ContactName = TxtContact.Text;
            _MVTask.MeterVerificationCustomerInfo.ContactNumber = TxtTelephone.Text;
            
            Close();
            
        }

        private void Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            // Any change in any box marks the dialog dirty; typing the original text back still
            // counts as a change.
            IsDirty = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private void TxtOwnerName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
           
            TextBox source = sender as TextBox;
            // The length is read before the typed character is added, so a box already holding 20
            // characters shows the warning when a 21st is typed; the handler only warns.
            if (source.Text.Length >= 20)
            {
                DPIMessageBox.Show(Global.GetString("CharacterLimitTxt"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
            }    
        }
    }
}
