/*
 * Adds a McAfee tab to the host's main dialog and fills it from three test results: the antivirus,
 * HIP and ePO agent checks. Start stores the host objects and registers a listener for each test
 * configuration. initUI then builds the tab control. Each incoming result updates one shared
 * plugin state and is sent to the control's text, state viewer and grid on the UI thread. resetUI
 * clears the tab and returns the state to INIT.
 */
using System;
using System.Windows.Forms;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.PluginLibrary;
using CatChecker.TestLibrary;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.StateViewer;
using CatChecker.UserInterface.Main;

namespace CatChecker.PluginMcafee
{
    public class Plugin : AbstractPlugin, IPlugin 
    {
        /// <summary>
        /// Host objects that Start stores. initUI and the listener code cast the form to
        /// mainDialog, so Start must run before initUI.
        /// </summary>
        private Form m_frm = null;
        private ICallback m_callback = null;
        private LoginItem m_loginItem = null;
        private IPluginControl m_control;
        /// <summary>
        /// Combined state of all three tests. It starts at INIT and changes only through
        /// updatePluginState and resetPluginState.
        /// </summary>
        private state m_state = state.INIT;

        /// <summary>
        /// One listener per test. Each is created and kept even when its configuration is not found
        /// and it never gets registered.
        /// </summary>
        private TestResultListener regVSTestListener = null;
        private TestResultListener regFWTestListener = null;
        private TestResultListener regEPOTestListener = null;
        private ILogger logger = LoggerFactory.getInstance(typeof(Plugin));

        // methods ##########################################################################

        // getter
        public string description
        {
            get { return "McAfee"; }
        }

        public string name
        {
            get { return "Mcafee"; }
        }

        public state state
        {
            get { return m_state; }
        }
       
        // events -----------------------------------------------------------------------------

        public event StateChangedEventHandler StateChanged;

        /// <summary>
        /// Only INIT and INCOMPLETE accept any incoming state. UNKNOWN can only become ERROR, and
        /// every other current state is kept. So the first result that is not INCOMPLETE usually
        /// fixes the state. For example, INIT then OK then ERROR stays OK.
        /// </summary>
        private void updatePluginState(state state)
        {
            if (m_state == state.INIT)
            {
                // Here the parameter named state is assigned, not the enum.
                m_state = state;
            }
            else if (m_state == state.INCOMPLETE)
            { 
                m_state = state; 
            }
            else if (m_state == state.UNKNOWN && state == state.ERROR)
            {
                m_state = state.ERROR; 
            }
        }


        // methods ----------------------------------------------------------------------------

        public IPluginControl control
        {
            get { return m_control; }
            set { m_control = value; }
        }

        /// <summary>
        /// The form and login item are passed by ref but only copied here. Later reassignments by
        /// the caller do not reach the plugin.
        /// </summary>
        public void Start(ICallback callback, ref Form frm, ref LoginItem id)
        {
            m_callback = callback;
            m_frm = frm;
            m_loginItem = id;
            // Listeners are registered as soon as the form is known, so results can arrive before
            // initUI has created the control.
            registerTestStateListener();
        }

        public void initUI()
        {
            // The control gets its settings from an XMLConfParser keyed by the lowercased name,
            // "mcafee".
            m_control = new McafeePluginControl();
            control.myPlugin = m_callback;
            control.conf = new XMLConfParser(name.ToLower(), false);
            control.parentContainer = m_frm as mainDialog;
            UserControl page = control as UserControl;
            (m_frm as mainDialog).addTabPage(ref page, name, description);
        }

        public void resetUI()
        {
            // The base class resets the control first. The state then goes back to INIT, so the
            // next result is accepted again.
            base.resetUI(control as Control);

            this.resetPluginState();
        }


        public void resetPluginState()
        {
            m_state = state.INIT;
        }

        public void registerTestStateListener()
        {
            regVSTestListener = new TestResultListener();
            regVSTestListener.testResultAvailable += setRegVSTestdata;
            // A listener is registered with the dialog only when a configuration exists for that
            // id. Its handler is attached beforehand, so no result is missed.
            regVSTestListener.testConfiguration = ((mainDialog)m_frm).getTestConfigurationByIdForPlugin(15);
            if (regVSTestListener.testConfiguration != null)
            {
                ((mainDialog)m_frm).registerTestResultListenerFromPlugin(regVSTestListener);
            }

            regFWTestListener = new TestResultListener();
            regFWTestListener.testResultAvailable += setRegFWTestdata;
            regFWTestListener.testConfiguration = ((mainDialog)m_frm).getTestConfigurationByIdForPlugin(16);
            if (regFWTestListener.testConfiguration != null)
            {
                ((mainDialog)m_frm).registerTestResultListenerFromPlugin(regFWTestListener);
            }

            regEPOTestListener = new TestResultListener();
            regEPOTestListener.testResultAvailable += setRegEpoTestdata;
            regEPOTestListener.testConfiguration = ((mainDialog)m_frm).getTestConfigurationByIdForPlugin(14);
            if (regEPOTestListener.testConfiguration != null)
            {
                ((mainDialog)m_frm).registerTestResultListenerFromPlugin(regEPOTestListener);
            }
        }

        /// <summary>
        /// Result handler for configuration 15. The handlers for 16 and 14 follow the same pattern
        /// with different control parts.
        /// </summary>
        public void setRegVSTestdata(TestTierConfigurationEntry testConf, TestResult testResult)
        {
            // The cast happens outside the try. A null or different control will fail here
            // uncaught, for example if a result arrives before initUI.
            McafeePluginControl uiControl = (McafeePluginControl)control;
            try
            {
                // The state is updated before any UI work, so it still changes when the window is
                // gone.
                this.updatePluginState(testResult.state);

                // If resultData is another type, the cast throws. The general catch below logs it,
                // and the text and state viewer are not updated.
                KeyValueDataTable dataSet = (KeyValueDataTable)testResult.resultData;

                // Invoke runs the update on the control's UI thread and blocks until it finishes.
                // The message, the state and any data table are applied in that order.
                uiControl.Invoke(new McafeePluginControl.UpdateTextHandler(uiControl.UpdateControl), new object[] { uiControl.getTxtAntivirStatus(), testResult.message });
                uiControl.Invoke(new McafeePluginControl.UpdateStateviewHandler(uiControl.UpdateStateviewer), new object[] { uiControl.getStvAntivirStatus(), testResult.state });
                // A null table leaves the grid as it was, while the text and state still change.
                if (dataSet != null)
                {
                    uiControl.Invoke(new McafeePluginControl.UpdateDataGridViewHandler(uiControl.UpdateDataGridView), new object[] { uiControl.getDgvAntivir(), dataSet });
                }
            }
            catch (InvalidOperationException)
            {
                // ignore because window got closed
            }
            catch (Exception e)
            {
                // Any other failure is only logged and is not rethrown to the listener's caller.
                logger.error(e.ToString());
            }
        }

        /// <summary>
        /// Same steps as the first handler, for configuration 16, using the HIP text, state viewer
        /// and grid.
        /// </summary>
        public void setRegFWTestdata(TestTierConfigurationEntry testConf, TestResult testResult)
        {
            McafeePluginControl uiControl = (McafeePluginControl)control;
            try
            {
                this.updatePluginState(testResult.state);

                KeyValueDataTable dataSet = (KeyValueDataTable)testResult.resultData;
                uiControl.Invoke(new McafeePluginControl.UpdateTextHandler(uiControl.UpdateControl), new object[] { uiControl.getTxtHipStatus(), testResult.message });
                uiControl.Invoke(new McafeePluginControl.UpdateStateviewHandler(uiControl.UpdateStateviewer), new object[] { uiControl.getStvHipStatus(), testResult.state });
                if (dataSet != null)
                {
                    uiControl.Invoke(new McafeePluginControl.UpdateDataGridViewHandler(uiControl.UpdateDataGridView), new object[] { uiControl.getDgvHip(), dataSet });
                }
            }
            catch (InvalidOperationException)
            {
                // ignore because window got closed
            }
            catch (Exception e)
            {
                logger.error(e.ToString());
            }
        }

        /// <summary>
        /// Same steps for configuration 14, using the ePO agent text, state viewer and grid.
        /// </summary>
        public void setRegEpoTestdata(TestTierConfigurationEntry testConf, TestResult testResult)
        {
            McafeePluginControl uiControl = (McafeePluginControl)control;
            try
            {
                this.updatePluginState(testResult.state);

                KeyValueDataTable dataSet = (KeyValueDataTable)testResult.resultData;
                uiControl.Invoke(new McafeePluginControl.UpdateTextHandler(uiControl.UpdateControl), new object[] { uiControl.getTxtEpoAgentStatus(), testResult.message });
                uiControl.Invoke(new McafeePluginControl.UpdateStateviewHandler(uiControl.UpdateStateviewer), new object[] { uiControl.getStvEpoAgentStatus(), testResult.state });
                if (dataSet != null)
                {
                    uiControl.Invoke(new McafeePluginControl.UpdateDataGridViewHandler(uiControl.UpdateDataGridView), new object[] { uiControl.getDgvEpoAgent(), dataSet });
                }
            }

            catch (InvalidOperationException)
            {
                // ignore because window got closed
            }
            catch (Exception e)
            {
                // Same handling as the other handlers: the error is logged and the result is
                // dropped.
                logger.error(e.ToString());
            }
        }
    }
}
