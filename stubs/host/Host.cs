// A plain stand-in for the host program that loads this plug-in: only the types and members that the
// plug-in calls, and the host's part of starting it. It is not the host program.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CatChecker.Library;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.StateViewer;
using CatChecker.PluginLibrary;
using CatChecker.TestLibrary;

namespace CatChecker.Library
{
    public enum state { INIT, OK, INCOMPLETE, UNKNOWN, ERROR }

    public class LoginItem
    {
    }

    public class XMLConfParser
    {
        public XMLConfParser(string name, bool create)
        {
        }
    }
}

namespace CatChecker.Library.Log
{
    public interface ILogger
    {
        void error(string message);
    }

    public class LoggerFactory : ILogger
    {
        private Type m_type;

        public static ILogger getInstance(Type type)
        {
            return new LoggerFactory { m_type = type };
        }

        public void error(string message)
        {
            Console.Error.WriteLine("ERROR " + m_type.Name + ": " + message);
        }
    }
}

namespace CatChecker.Library.CatCheckerDataSet
{
    public class KeyValueDataTable : DataTable
    {
        public KeyValueDataTable()
        {
            Columns.Add("Key");
            Columns.Add("Value");
        }
    }
}

namespace CatChecker.Library.StateViewer
{
    public class StateViewerControl : Label
    {
        private state m_state;

        public StateViewerControl()
        {
            state = state.INIT;
        }

        public state state
        {
            get { return m_state; }
            set { m_state = value; Text = value.ToString(); }
        }
    }
}

namespace CatChecker.TestLibrary
{
    public class TestTierConfigurationEntry
    {
        public int id { get; set; }
    }

    public class TestResult
    {
        public state state { get; set; }
        public string message { get; set; }
        public object resultData { get; set; }
    }

    public class TestResultListener
    {
        public event Action<TestTierConfigurationEntry, TestResult> testResultAvailable;

        public TestTierConfigurationEntry testConfiguration { get; set; }

        public void resultAvailable(TestResult result)
        {
            testResultAvailable?.Invoke(testConfiguration, result);
        }
    }
}

namespace CatChecker.PluginLibrary
{
    public delegate void StateChangedEventHandler(IPlugin plugin);

    public interface ICallback
    {
    }

    public interface IPlugin
    {
        string name { get; }
        state state { get; }
        void Start(ICallback callback, ref Form frm, ref LoginItem id);
        void initUI();
        void resetUI();
    }

    public interface IPluginControl
    {
        ICallback myPlugin { get; set; }
        XMLConfParser conf { get; set; }
        UserInterface.Main.mainDialog parentContainer { get; set; }
    }

    public abstract class AbstractPlugin
    {
        /// <summary>
        /// Empties the page and the controls nested in it: text boxes' text, grids' data, and state
        /// viewers back to INIT.
        /// </summary>
        protected void resetUI(Control page)
        {
            foreach (Control child in page.Controls)
            {
                if (child is TextBox)
                {
                    child.Text = "";
                }
                else if (child is DataGridView)
                {
                    ((DataGridView)child).DataSource = null;
                }
                else if (child is StateViewerControl)
                {
                    ((StateViewerControl)child).state = state.INIT;
                }
                resetUI(child);
            }
        }
    }
}

namespace CatChecker.UserInterface.Main
{
    public class mainDialog : Form, ICallback
    {
        private TabControl m_tabs = new TabControl();
        private List<int> m_testIds;
        private List<TestResultListener> m_listeners = new List<TestResultListener>();

        /// <summary>
        /// testIds: the tests that the host has configured.
        /// </summary>
        public mainDialog(IEnumerable<int> testIds)
        {
            m_testIds = new List<int>(testIds);
            Width = 640;
            Height = 600;
            m_tabs.Dock = DockStyle.Fill;
            Controls.Add(m_tabs);
        }

        public void startPlugin(IPlugin plugin)
        {
            Form frm = this;
            LoginItem id = new LoginItem();
            plugin.Start(this, ref frm, ref id);
            plugin.initUI();
        }

        public void addTabPage(ref UserControl page, string name, string description)
        {
            TabPage tab = new TabPage(name);
            tab.ToolTipText = description;
            page.Dock = DockStyle.Fill;
            tab.Controls.Add(page);
            m_tabs.TabPages.Add(tab);
        }

        public TestTierConfigurationEntry getTestConfigurationByIdForPlugin(int id)
        {
            return m_testIds.Contains(id) ? new TestTierConfigurationEntry { id = id } : null;
        }

        public void registerTestResultListenerFromPlugin(TestResultListener listener)
        {
            m_listeners.Add(listener);
        }

        /// <summary>
        /// Hands a finished test's result to each listener registered for that test's id.
        /// </summary>
        public void publishTestResult(int id, TestResult result)
        {
            foreach (TestResultListener listener in m_listeners)
            {
                if (listener.testConfiguration.id == id)
                {
                    listener.resultAvailable(result);
                }
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// Host.exe PLUGIN.dll RESULTS.txt... where each results line is id|STATE|message, optionally
        /// followed by |key=value;key=value;...
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            List<string[]> runs = args.Skip(1).Select(File.ReadAllLines).ToList();
            mainDialog dialog = new mainDialog(runs.SelectMany(run => run).Select(line => int.Parse(line.Split('|')[0])));
            List<IPlugin> plugins = new List<IPlugin>();
            foreach (Type type in Assembly.LoadFrom(args[0]).GetTypes())
            {
                if (typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    plugins.Add((IPlugin)Activator.CreateInstance(type));
                    dialog.startPlugin(plugins[plugins.Count - 1]);
                }
            }
            dialog.Shown += delegate
            {
                foreach (string[] run in runs)
                {
                    plugins.ForEach(plugin => plugin.resetUI());
                    foreach (string line in run)
                    {
                        string[] parts = line.Split(new char[] { '|' }, 4);
                        TestResult result = new TestResult { state = (state)Enum.Parse(typeof(state), parts[1]), message = parts[2] };
                        if (parts.Length > 3)
                        {
                            KeyValueDataTable data = new KeyValueDataTable();
                            foreach (string pair in parts[3].Split(';'))
                            {
                                data.Rows.Add(pair.Split(new char[] { '=' }, 2));
                            }
                            result.resultData = data;
                        }
                        dialog.publishTestResult(int.Parse(parts[0]), result);
                    }
                    plugins.ForEach(plugin => Console.WriteLine(plugin.name + ": " + plugin.state));
                }
            };
            Application.Run(dialog);
        }
    }
}
