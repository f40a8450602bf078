/*
 * Drives a page-by-page wizard for meter verification. Its pages sit in an ordered linked list
 * filled from a named method path in the widget definition, are created lazily on first visit and
 * are shown in a placeholder. The Next, Back, Finish, Cancel and Help buttons delegate to the
 * current page: Next advances only when the page calls back, and Finish and Cancel both raise
 * FinishMethodClicked. Pages share data through a key/value dictionary and report progress flags.
 * PrepareToClose reads those flags to warn before closing and, when a run is abandoned, writes
 * values to the device that switch verification off. ChooseOrLoadMethodPath must run after
 * Initialize, since it needs MethodWidgetDefinition and the controller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.Windows;
using System.Windows.Forms;

namespace MeterVerification
{
    public partial class MethodWidget : WidgetControl, IWizardContainer, IWizard
    {
        #region members
        /// <summary>
        /// Ordered wizard pages; navigation follows the Next/Previous links, and one PageNode can
        /// sit in more than one list node when added by AddFirst, AddNext, AddBefore or
        /// AddPageBefore.
        /// </summary>
        private LinkedList<PageNode> _PageList = new LinkedList<PageNode>();
        /// <summary>
        /// Node being shown; null until the first Load, and every button handler tests it before
        /// touching the page.
        /// </summary>
        private LinkedListNode<PageNode> _CurrentPage;
        /// <summary>
        /// Set by LoadLastPage to the node whose page definition is marked IsLast.
        /// </summary>
        private LinkedListNode<PageNode> _MethodCompletePage;
        /// <summary>
        /// Name of the path last passed to AddMethodPath, used by RemoveCurrentMethodPath.
        /// </summary>
        private string _CurrentMethodPath = string.Empty;
        private FinishMethodEventHandler _FinishMethodClicked;
        /// <summary>
        /// Shared page data written by SetValue and read by GetValue; the widget owns the values
        /// and disposes any IDisposable ones in Dispose.
        /// </summary>
        private Dictionary<string, object> _TempDictionary;
        /// <summary>
        /// This flag and the next are set by pages through SetMVProgressState and
        /// SetDataSavingState and are read only by PrepareToClose.
        /// </summary>
        private bool IsMVInProgress;
        private bool IsDataSavingInProgress;
        /// <summary>
        /// Run state stored by SaveMVRunState and handed back unchanged by GetPreviousRunState.
        /// </summary>
        public MVState _MVState;        
        /// <summary>
        /// Message box caption, chosen in Initialize from the IsOnlineMV feature.
        /// </summary>
        private string MsgBoxTitle;

        #endregion 

        public event FinishMethodEventHandler FinishMethodClicked
        {          
            add { this._FinishMethodClicked += value; }
            remove { this._FinishMethodClicked -= value; }
        }

        public MethodWidget()
            : base()
        {
            this.InitializeComponent();
            IsMethodAborted = false;
            _TempDictionary = new Dictionary<string, object>();
            // Lets the current page run WidgetClosing when the widget is unloaded; Dispose unhooks
            // this handler again.
            this.Unloaded += MethodWidget_Unloaded;  
        }

        /// <summary>
        /// Only a page already created by Load gets WidgetClosing; nothing happens before the first
        /// page is shown.
        /// </summary>
        void MethodWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            //MethodWidget should receive this event from CloseWindow of MethodWidgetWindow, if _CurrentPage is not null 
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                _CurrentPage.Value.Page.WidgetClosing();
            }
        }

        public MethodWidgetDefinition MethodWidgetDefinition { get; set; }
        public bool IsMethodAborted { get; set; }      
        /// <summary>
        /// Returns no controller while Device is not set.
        /// </summary>
        protected override SOLRELIO.UI.IWidgetController CreateDeviceWidget()
        {
            if (Device != null)
            {
                return new SOLRELIO.UI.MethodWidgetController(this.Device);
            }
            else
            {
                return null;
            }
        }

        public override void Initialize() 
        {
            base.Initialize();
            // The as cast leaves MethodWidgetDefinition null if the definition is of another type,
            // and the later path and page lookups read it.
            this.MethodWidgetDefinition = this.Definition as MethodWidgetDefinition;

            //Added for  offline MV functionalities
            if (this.Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                this.MsgBoxTitle = this.Controller.ResourceProvider.GetString("Meter_Verfication");
            }
            else
            {
                this.MsgBoxTitle = this.Controller.ResourceProvider.GetString("MV_Label");
            }
            ApplyLabel();
        }

        private void ApplyLabel()
        {
            btnBack.Content = this.Controller.ResourceProvider.GetString("Back");
            btnNext.Content = this.Controller.ResourceProvider.GetString("Next");
            btnFinish.Content = this.Controller.ResourceProvider.GetString("Finish");
            btnCancel.Content = this.Controller.ResourceProvider.GetString("res_Cancel");
            btnHelp.Content = this.Controller.ResourceProvider.GetString("Help");
        }


        #region public methods

        /// <summary>
        /// Order matters: the pages of the default path are queued first, then the controller is
        /// initialised, then the first page is loaded, and only then is callback called with null.
        /// An exception is logged and swallowed, and in that case callback is not called at all.
        /// </summary>
        public void ChooseOrLoadMethodPath(GenericCallback callback)
        {
            try
            {
                this.AddMethodPath(MethodWidgetDefinition.DefaultMethodPath);

                this.Controller.Initialize();

                this.BuildLayout();

                callback(null);                
            }
            catch (Exception ex)
            {
                Log.Error("Exception at ChooseOrLoadMethodPath : " + ex.Message);
            }
        }

        public void AddMethodPath(string pathName)
        {
            // The name is kept even when no such path exists, so RemoveCurrentMethodPath later
            // finds nothing to remove.
            _CurrentMethodPath = pathName;
            var path = this.GetMethodPath(pathName);
            if (path != null)
            {
                foreach (var element in path.Children)
                {
                    var pageElement = (element as MethodPageNameDefinition);
                    // createPageNode returns null when the view has no page of this name, and that
                    // null is still appended.
                    this.AddLast(pageElement.Name);
                }                
            }
        }

        public void RemoveCurrentMethodPath()
        {
            // Each page name of the path must be in the list; RemovePage reads
            // GetNode(name).Value, which throws NullReferenceException for a missing name.
            var path = this.GetMethodPath(_CurrentMethodPath);
            if (path != null)
            {
                foreach (var element in path.Children)
                {
                    var pageElement = (element as MethodPageNameDefinition);
                    this.RemovePage(pageElement.Name);
                }
            }
        }

        /// <summary>
        /// Works like RemoveCurrentMethodPath but for any named path, and leaves _CurrentMethodPath
        /// unchanged.
        /// </summary>
        public void RemoveMethodPath(string name)
        {
            var path = this.GetMethodPath(name);
            if (path != null)
            {
                foreach (var element in path.Children)
                {
                    var pageElement = (element as MethodPageNameDefinition);
                    this.RemovePage(pageElement.Name);
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Returns null when the definition has no methodPaths element, when that element is not a
        /// path collection, or when the named lookup gives nothing of type MethodPathDefinition.
        /// </summary>
        private MethodPathDefinition GetMethodPath(string pathName)
        {
            if (!this.Definition.ContainsElement("methodPaths"))
                return null;

            var paths = this.Definition.GetElement("methodPaths") as MethodPathCollectionDefinition;

            if (paths == null)
                return null;

            var result = paths.GetElement(pathName) as MethodPathDefinition;

            return result;
        }

        private void BuildLayout()
        {           
            // The layout is only the first page of the list; an empty list shows nothing.
            this.FirstPage();
        }

        /// <summary>
        /// The page definition is looked up by name in the widget's View; the node starts with no
        /// Page or View, and Load fills both on the first visit.
        /// </summary>
        private PageNode createPageNode(string name)
        {
            MethodPageDefinition definition = MethodWidgetDefinition.View.GetElement(name) as MethodPageDefinition;
            PageNode item = null;

            if (definition != null)
            {
                item = new PageNode { Definition = definition };
            }
            return item;
        }

        #region methods for the page linked list
        public void AddLast(string name)
        {
            PageNode node = createPageNode(name);
            _PageList.AddLast(node);
        }

        public void RemovePage(string name)
        {
            // LinkedList.Remove(T) removes the first list node holding this PageNode, so a page
            // added twice loses only its earlier occurrence.
            PageNode node = GetNode(name).Value;
            _PageList.Remove(node);
        }

        /// <summary>
        /// Linear search from the front: the first node whose definition name matches wins, and
        /// null is returned when none does.
        /// </summary>
        private LinkedListNode<PageNode> GetNode(string name)
        {
            LinkedListNode<PageNode> node = _PageList.First;
            while (node != null)
            {
                if (node.Value.Definition.Name == name)
                {
                    break;
                }
                node = node.Next;
            }
            return node;
        }

        /// <summary>
        /// Unlike the other insert methods this builds a fresh PageNode, so the new page is created
        /// anew on its first Load; the after page must exist, since AddAfter throws
        /// ArgumentNullException for a null node.
        /// </summary>
        public void AddPageAfter(string after, string name)
        {
            LinkedListNode<PageNode> afterNode = GetNode(after);
            PageNode node = createPageNode(name);
            _PageList.AddAfter(afterNode, node);
        }

        /// <summary>
        /// Reuses the PageNode of an existing entry, so the list then holds it at the front and at
        /// its old position; Next is enabled and Back hidden, as for a starting page.
        /// </summary>
        public void AddFirst(string name)
        {
            PageNode node = GetNode(name).Value;
            _PageList.AddFirst(node);
            SetButtonState(MethodPageButtonState.NextEnabled);
        }

        /// <summary>
        /// Inserts the named page's existing PageNode right after the current page, so the next
        /// Next press reaches it; if that page was already shown its Page object is shared, so Load
        /// calls ReEnter instead of Enter.
        /// </summary>
        public void AddNext(string name)
        {
            PageNode node = GetNode(name).Value;
            _PageList.AddAfter(_CurrentPage, node);
        }

        /// <summary>
        /// Works like AddNext but inserts before the current page, so Back reaches it.
        /// </summary>
        public void AddBefore(string name)
        {
            PageNode node = GetNode(name).Value;
            _PageList.AddBefore(_CurrentPage, node);
        }

        /// <summary>
        /// Both pages must already be in the list; pagetoAdd's PageNode is placed before page as an
        /// extra list node.
        /// </summary>
        public void AddPageBefore(string page, string pagetoAdd)
        {
            LinkedListNode<PageNode> pageNode = GetNode(page);
            PageNode pagetoAddNode = GetNode(pagetoAdd).Value;
            _PageList.AddBefore(pageNode, pagetoAddNode);
        }
        #endregion 

        #region methods for page navigation

        public void FirstPage()
        {
            if (_PageList.Count > 0)
            {
                Load(_PageList.First);
            }
        }

        public void GotoPage(string pageName)
        {}

        /// <summary>
        /// A null target, past either end of the list, does nothing, so Next on the last page and
        /// Back on the first keep the current page.
        /// </summary>
        private void Load(LinkedListNode<PageNode> newPage)
        {
            if (newPage == null)
                return;

            // The old page leaves before _CurrentPage moves, and _CurrentPage is set before Enter,
            // so calls a page makes while entering, such as AddNext or SetButtonState, act on the
            // new page.
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null) 
            {
                _CurrentPage.Value.Page.Leave();
            }
            _CurrentPage = newPage;
            if (newPage.Value.Page == null)
            {
                // The view comes from the device's control factory, and the page logic is a
                // separate object: the type named in the definition loaded by TypeLoader, or a
                // plain MethodPage when no type is given.
                newPage.Value.View = this.Device.ControlFactory.CreateControl(this.Controller, this, newPage.Value.Definition) as UIElement;

                if (!string.IsNullOrEmpty((newPage.Value.Definition as ElementDefinition).Type))
                {
                    var type = TypeLoader.LoadType((newPage.Value.Definition as ElementDefinition).Type);
                    // Activator needs a public parameterless constructor; a type that is not an
                    // IMethodPage leaves Page null.
                    newPage.Value.Page = Activator.CreateInstance(type) as IMethodPage;                    
                }
                else
                {
                    newPage.Value.Page = new MethodPage();
                }                
                // All four links are set before Enter, so the page can reach the wizard, the
                // controller and its definition from Enter.
                newPage.Value.Page.Wizard = this;
                newPage.Value.Page.Controller = this.Controller;
                newPage.Value.Page.PageDefinition = newPage.Value.Definition;
                newPage.Value.Page.WizardContainer = this;
                newPage.Value.Page.Enter();
            }
            else
            {
                //To reinitailize the state with residual from previous page state
                newPage.Value.Page.ReEnter();
            }

            this.SetWindowTitle(newPage.Value.Definition.Label);
            // Only a last page has its button state forced here; other pages set their own through
            // SetButtonState.
            if (newPage.Value.Definition.IsLast)
            {
                this.SetButtonState(MethodPageButtonState.NextDisabled_FinishEnabled);
            }
            this.WidgetPlaceHolder.Content = newPage.Value.View;
        }

        private void SetWindowTitle(string PageLabel)
        {
            // With the IsOfflineMV feature, SMV_ title keys are mapped to their MV_ counterparts
            // before lookup, for example SMV_StartPageTitle becomes MV_StartPageTitle; any other
            // label is looked up as it is.
            bool bSSMV = this.Device.IsFeatureEnabled("IsOfflineMV");

            if (bSSMV)
            {
               if(PageLabel == "SMV_DeviceInfoPageTitle")
                   PageLabel = "MV_DeviceInfoPageTitle";

                if (PageLabel == "SMV_TestDefinitionPageTitle")
                    PageLabel = "MV_TestDefinitionPageTitle";

                if (PageLabel == "SMV_StartPageTitle")
                    PageLabel = "MV_StartPageTitle";

                if (PageLabel == "SMV_TestResultsPageTitle")
                    PageLabel = "MV_TestResultsPageTitle";

                if (PageLabel == "SMV_ReportPageTitle")                
                    PageLabel = "MV_ReportPageTitle";                            
            }

            this.ParentWindow.Title = this.Device.ResourceProvider.GetString(PageLabel);
        }

        /// <summary>
        /// Prefers an IsLast page already in the list, and SingleOrDefault throws
        /// InvalidOperationException if more than one is there. Otherwise each IsLast page in the
        /// View is appended, and _MethodCompletePage ends at the last one added. If neither finds a
        /// page, _MethodCompletePage keeps its earlier value, and Load ignores it when that value
        /// is null.
        /// </summary>
        private void LoadLastPage()
        {
            PageNode methodCompletePage = _PageList.Where(p => p.Definition.IsLast).SingleOrDefault();
            if (methodCompletePage != null)
            {
                _MethodCompletePage = _PageList.Find(methodCompletePage);
            }
            else if (MethodWidgetDefinition.View != null)
            {
                foreach (var element in MethodWidgetDefinition.View.Children)
                {
                    var page = (element as MethodPageDefinition);
                    if (page.IsLast)
                    {
                        PageNode node = createPageNode(page.Name);

                        _PageList.AddLast(node);
                        // Points at the node just added, so Load navigates to the completion page.
                        _MethodCompletePage = _PageList.Find(node);
                    }                    
                }
            }
            Load(_MethodCompletePage);
        }
        
        #endregion 

        #region Dictionary set/ get methods

        /// <summary>
        /// Null values are ignored, so a key cannot be cleared this way and keeps its previous
        /// value.
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (value != null)
            {
                Log.Debug("Method : SetValue key: " + key);
                _TempDictionary[key] = value;
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a key that was never set, so a page must
        /// write a key before any page reads it.
        /// </summary>
        public object GetValue(string key)
        {
            return _TempDictionary[key];
        }
        #endregion

        //need to store state to avoid any conflicts with other operations

        public void SetMVProgressState(bool bValue)
        {
            IsMVInProgress = bValue;
        }

        public void SetDataSavingState(bool bValue)
        {
            IsDataSavingInProgress = bValue;
        }

         public void SaveMVRunState(MVState mvstate)
        {
            _MVState = mvstate;
        }

        public MVState GetPreviousRunState()
        {
            return _MVState;
        }
        #region buttons actions

        /// <summary>
        /// Pages may call this from worker threads; Invoke marshals to the UI thread and waits
        /// until the buttons are updated.
        /// </summary>
        public void SetButtonState(MethodPageButtonState state)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)(() => buttonstate(state)));
            }
            else
            {
                buttonstate(state);
            }
        }

        /// <summary>
        /// Returning false keeps the window open. A run in progress asks for confirmation: for an
        /// ff device with fixed-current output only the continue-measure warning is shown, and
        /// otherwise a Yes also writes values that switch off flow verification. Pending data
        /// saving asks again, and reports are closed only when closing goes ahead.
        /// </summary>
        public override bool PrepareToClose()
        {
            //check for method abort/cancel
            MVStartOperation mvstartOp = Controller.GetOperation("MVStartOperation") as MVStartOperation;
            if (IsMVInProgress)
            {
                string str = "";
                bool bEnableFlowOutFCFV = false;

                string cautionMsg = Controller.ResourceProvider.GetString("WindowCloseWarning");

                //to show continue measure caution message, for FF
                if (Device.Identity.DeviceType == "ff" && mvstartOp.MVOutputState == AppConstants.MVOutputState.FixedCurrent)
                {
                    str = "WindowCloseWarningFFContinueMeasure";
                }
                else
                {
                    str = "WindowCloseWarning";
                    bEnableFlowOutFCFV = true;
                }

                str = Controller.ResourceProvider.GetString(str);


                // Cancel, like No, keeps the window open.
                DPIMessageBoxResults result = DPIMessageBox.Show(str, MsgBoxTitle, DPIMessageBoxButtons.YesNo, MessageBoxImage.Warning);

                if (result == DPIMessageBoxResults.Cancel || result == DPIMessageBoxResults.NO)
                {
                    return false;
                }
                else
                {
                    if (bEnableFlowOutFCFV)
                    {
                        ItemValueCollection writeValues = new ItemValueCollection();
                        // EnableFCFVerification 0 is written on every such close; HART devices
                        // also get OutputStateDuringFCFV 0 and StiffnessLimitSetpoint 0.04.
                        writeValues.Add(new ItemValue("EnableFCFVerification", 0));

                        if (Device.IsFeatureEnabled("IsHARTDevice"))
                        {
                            writeValues.Add(new ItemValue("OutputStateDuringFCFV", 0));
                            writeValues.Add(new ItemValue("StiffnessLimitSetpoint", 0.04));
                        }

                        ItemResultCollection results = null;
                        DiagnosticInfoCollection diagInfo = null;

                        StatusCode sc = Device.Write(new OperationContext(), writeValues, out results, out diagInfo);
                        // A failed write blocks closing only when the communication status is
                        // other than 1; with status 1 the failure is ignored and closing goes on.
                        if (!StatusCode.IsGood(sc) && Device.DataSource.GetCommunicationStatus() != 1)
                        {
                            DPIMessageBox.Show(Controller.ResourceProvider.GetString("failed_mv_abort_msg"), MsgBoxTitle,
                               DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                }
            }

            // Uses the same status test: the discard warning is shown only while data saving is
            // flagged and the status is other than 1.
            if (IsDataSavingInProgress && Device.DataSource.GetCommunicationStatus() != 1)
            {
                string str = Controller.ResourceProvider.GetString("DataDiscardWarning");

                DPIMessageBoxResults result = DPIMessageBox.Show(str, MsgBoxTitle, DPIMessageBoxButtons.YesNo, MessageBoxImage.Warning);

                if (result == DPIMessageBoxResults.NO)
                {
                    return false;
                }
            }
            CloseMVReport();
            return true;
        }

        //Close Report onto DB to unlock otherwise will show - Error opening Report RDF file 
        private void CloseMVReport()
        {
            // Any exception is swallowed, including one from a control that is not of the expected
            // report or chart type, so this step never blocks closing.
            try
            {
                SOLRELIO.UI.IControl iReport = this.Controller.GetControl("MVReport");
                SOLRELIO.UI.IControl iMVChart = this.Controller.GetControl("MVGraphImg");

                if (iReport != null)
                {
                    var MVReport = iReport as MVSnapOnDB.MVReportControl;
                    MVReport.Close();
                }
                if (iMVChart != null)
                {
                    var MVGraph = iMVChart as MVSnapOnDB.MVChartControl;
                    MVGraph.Close();
                }
            }
            catch (Exception)
            {}
            
        }
        /// <summary>
        /// Sets the visibility and enabled state of the five buttons for each state; where a state
        /// omits IsEnabled for a button, that button keeps its last value, such as Back after
        /// BackButtonState, or Finish, which is never disabled here.
        /// </summary>
        private void buttonstate(MethodPageButtonState state)
        {
            switch (state)
            {
                case MethodPageButtonState.NextDisabled:
                    this.btnBack.Visibility = Visibility.Collapsed;

                    this.btnNext.Visibility = Visibility.Visible;
                    this.btnNext.IsEnabled = false;

                    this.btnFinish.Visibility = Visibility.Collapsed;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnCancel.IsEnabled = true;

                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.NextEnabled:
                    this.btnBack.Visibility = Visibility.Collapsed;

                    this.btnNext.Visibility = Visibility.Visible;
                    this.btnNext.IsEnabled = true;

                    this.btnFinish.Visibility = Visibility.Collapsed;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnCancel.IsEnabled = true;

                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.NextDisabled_BackEnabled:
                    this.btnBack.Visibility = Visibility.Visible;

                    this.btnNext.Visibility = Visibility.Visible;
                    this.btnNext.IsEnabled = false;

                    this.btnFinish.Visibility = Visibility.Collapsed;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnCancel.IsEnabled = true;

                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.BackAndNextEnabled:
                    this.btnBack.Visibility = Visibility.Visible;
                    this.btnBack.IsEnabled = true;

                    this.btnNext.Visibility = Visibility.Visible;
                    this.btnNext.IsEnabled = true;

                    this.btnFinish.Visibility = Visibility.Collapsed;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnCancel.IsEnabled = true;

                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.FinishEnabled:
                    this.btnBack.Visibility = Visibility.Collapsed;

                    this.btnNext.Visibility = Visibility.Collapsed;

                    this.btnFinish.Visibility = Visibility.Visible;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.NextDisabled_FinishEnabled:
                    this.btnBack.Visibility = Visibility.Visible;

                    this.btnNext.Visibility = Visibility.Collapsed;

                    this.btnFinish.Visibility = Visibility.Visible;

                    this.btnCancel.Visibility = Visibility.Visible;
                    this.btnHelp.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes only IsEnabled, not visibility, and skips the dispatcher check, so it must be
        /// called on the UI thread.
        /// </summary>
        public void BackButtonState(bool enable)
        {
            this.btnBack.IsEnabled = enable;
        }

        /// <summary>
        /// Next does not move by itself: the page gets a callback and calls it when it is ready,
        /// which may be later or not at all.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                _CurrentPage.Value.Page.OnNext(new SOLRELIO.UI.LoadNextCallback(LoadNextCallbackHandler));
            }
            
        }

        /// <summary>
        /// Loads the node after the current one; at the end of the list Load gets null and nothing
        /// changes.
        /// </summary>
        public void LoadNextCallbackHandler()
        {
            Load(_CurrentPage.Next);
        }

        /// <summary>
        /// Returns null until a page has been created and shown.
        /// </summary>
        public MethodPageDefinition GetActiveWidget()
        {
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                return _CurrentPage.Value.Definition;
            }
            else
                return null;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                _CurrentPage.Value.Page.OnBack();
            }

            // Back always moves after OnBack, without waiting for the page.
            Load(_CurrentPage.Previous);
        }

        /// <summary>
        /// OnFinish runs before subscribers hear of the finish, and the current page is passed as
        /// the event data.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                _CurrentPage.Value.Page.OnFinish();
            }

            if (_FinishMethodClicked != null)
            {
                _FinishMethodClicked(this,_CurrentPage.Value.Page);
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {   
            // The help file path is built from the application's folder; the topic depends on the
            // current page's name and falls back to the sensor and transmitter configuration topic
            // for unknown names or when no page is shown.
            string DisplayPath1 = SnapOnApplication.GetAbsoultePath("\\MeterVerification.chm");

            string HelpDocPath1 = "Sensor and Transmitter Configuration Panel.htm";
     
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                if (_CurrentPage.Value.Page.PageDefinition != null)
                {
                    switch (_CurrentPage.Value.Page.PageDefinition.Name)
                    {
                        case "DeviceInfoPage":
                            HelpDocPath1 = "Sensor and Transmitter Configuration Panel.htm";
                            break;
                        case "TestDefinitionPage":
                            HelpDocPath1 = "Test Definition Panel.htm";
                            break;
                        case "MVStartPage":
                            HelpDocPath1 = "Start Panel.htm";
                            break;
                        case "MVResultPage":
                            HelpDocPath1 = "Test Results Panel.htm";
                            break;
                        case "MVReportPage":
                            HelpDocPath1 = "Report Panel.htm";
                            break;
                    }
                }
            }

            Help.ShowHelp(null, DisplayPath1, HelpDocPath1);
        }

        /// <summary>
        /// Cancel raises the same FinishMethodClicked event as Finish, only after OnCancel instead
        /// of OnFinish.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if ((_CurrentPage != null) && (_CurrentPage.Value != null) && (_CurrentPage.Value.Page != null))
            {
                _CurrentPage.Value.Page.OnCancel();
            }

            if (_FinishMethodClicked != null)
            {
                _FinishMethodClicked(this,_CurrentPage.Value.Page);
            }
        }

        #endregion
        #endregion

        #region region IDisposable Members

        /// <summary>
        /// Unhooks the Unloaded and button handlers and disposes every page node. It detaches the
        /// controller from the device and disposes the IDisposable values held in the shared
        /// dictionary. Fields are set to null so the widget cannot navigate afterwards, and the
        /// base dispose runs last.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                this.Unloaded -= MethodWidget_Unloaded;

                if (this.btnBack != null)
                {
                    this.btnBack.Click -= btnBack_Click;
                }
                if (this.btnCancel != null)
                {
                    this.btnCancel.Click -= btnCancel_Click;
                }
                if (this.btnFinish != null)
                {
                    this.btnFinish.Click -= btnFinish_Click;
                }
                if (this.btnNext != null)
                {
                    this.btnNext.Click -= btnNext_Click;
                }


                if (this._PageList != null)
                {

                    foreach (var nn in this._PageList)
                    {
                        if (nn != null)
                        {
                            nn.Dispose();
                        }
                    }
                    this._PageList.Clear();
                    this._PageList = null;
                }


                if (this._CurrentPage != null)
                {
                    this._CurrentPage = null;
                }

                if (this._MethodCompletePage != null)
                {
                    this._MethodCompletePage = null;
                }

                if (this.MethodWidgetDefinition != null)
                {
                    this.MethodWidgetDefinition = null;
                }

                if (this.Controller != null)
                {
                    this.Device.RemoveWidget(this.Controller);
                }


                if (this._TempDictionary != null)
                {

                    foreach (var kvp in _TempDictionary)
                    {
                        if (kvp.Value != null)
                        {
                            IDisposable disposable = kvp.Value as IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }

                            disposable = null;

                        }
                    }
                    this._TempDictionary.Clear();
                    this._TempDictionary = null;

                }
                

            }
            base.Dispose(isDisposable);
        }
        #endregion

        #region IWizardContainer Members


        public bool IsCustomMethodAbort { get; set; }

        public void RemoveAllPages()
        {
        }
        #endregion
    }
}
