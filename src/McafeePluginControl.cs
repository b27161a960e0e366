/*
 * Builds the plug-in's tab page as three group boxes stacked in a table layout. Each box holds a
 * read-only status text, a state viewer and a read-only grid, and getters hand those nine controls
 * out so other code can fill them. The three Update methods each write one value into a given
 * control. The three delegate types declared beside them have matching signatures, which lets
 * those methods be passed to Control.Invoke. The IPluginControl properties are only stored here.
 */
using System.Windows.Forms;
using CatChecker.Library;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.StateViewer;
using CatChecker.PluginLibrary;
using CatChecker.UserInterface.Main;

namespace CatChecker.PluginMcafee
{
    /// <summary>
    /// The plug-in's tab page: the antivirus, host intrusion prevention and management agent
    /// sections, each with a status text, a state viewer and a key/value grid.
    /// </summary>
    public class McafeePluginControl : UserControl, IPluginControl
    {
        public delegate void UpdateTextHandler(TextBox textBox, string message);
        public delegate void UpdateStateviewHandler(StateViewerControl stateViewer, state state);
        public delegate void UpdateDataGridViewHandler(DataGridView grid, KeyValueDataTable data);

        /// <summary>
        /// Assigned once, by the constructor through addSection's out parameters; the getters below
        /// return these same instances.
        /// </summary>
        private TextBox m_txtAntivirStatus, m_txtHipStatus, m_txtEpoAgentStatus;
        private StateViewerControl m_stvAntivirStatus, m_stvHipStatus, m_stvEpoAgentStatus;
        private DataGridView m_dgvAntivir, m_dgvHip, m_dgvEpoAgent;

        public McafeePluginControl()
        {
            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            // Call order sets the row order top to bottom: antivirus, then host intrusion
            // prevention, then management agent.
            addSection(layout, "Antivirus", out m_txtAntivirStatus, out m_stvAntivirStatus, out m_dgvAntivir);
            addSection(layout, "Host intrusion prevention", out m_txtHipStatus, out m_stvHipStatus, out m_dgvHip);
            addSection(layout, "Management agent", out m_txtEpoAgentStatus, out m_stvEpoAgentStatus, out m_dgvEpoAgent);
            Controls.Add(layout);
        }

        private void addSection(TableLayoutPanel layout, string title, out TextBox txt, out StateViewerControl stv, out DataGridView dgv)
        {
            GroupBox section = new GroupBox();
            section.Text = title;
            section.Dock = DockStyle.Fill;
            txt = new TextBox();
            txt.ReadOnly = true;
            txt.Dock = DockStyle.Top;
            stv = new StateViewerControl();
            stv.Dock = DockStyle.Top;
            dgv = new DataGridView();
            dgv.ReadOnly = true;
            // Without this the grid would show an extra empty new row that also counts in
            // Rows.Count, so an empty table would report one row.
            dgv.AllowUserToAddRows = false;
            dgv.Dock = DockStyle.Fill;
            // Docking takes the controls in reverse order: the text on top, then the state, then the grid.
            section.Controls.AddRange(new Control[] { dgv, stv, txt });
            // Each section adds one 33% row style; percent sizes are shared out in proportion, so
            // the three rows split the height evenly.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 33F));
            layout.Controls.Add(section);
        }

        public ICallback myPlugin { get; set; }

        public XMLConfParser conf { get; set; }

        public mainDialog parentContainer { get; set; }

        /// <summary>
        /// WinForms controls must be changed on the thread that created them, so a caller on
        /// another thread has to marshal these calls, for example with Invoke and the matching
        /// delegate.
        /// </summary>
        public void UpdateControl(TextBox textBox, string message)
        {
            textBox.Text = message;
        }

        public void UpdateStateviewer(StateViewerControl stateViewer, state state)
        {
            stateViewer.state = state;
        }

        public void UpdateDataGridView(DataGridView grid, KeyValueDataTable data)
        {
            // Binding replaces whatever the grid showed before, and the table's Key and Value
            // columns become the grid's columns.
            grid.DataSource = data;
        }

        public TextBox getTxtAntivirStatus()
        {
            return m_txtAntivirStatus;
        }

        public StateViewerControl getStvAntivirStatus()
        {
            return m_stvAntivirStatus;
        }

        public DataGridView getDgvAntivir()
        {
            return m_dgvAntivir;
        }

        public TextBox getTxtHipStatus()
        {
            return m_txtHipStatus;
        }

        public StateViewerControl getStvHipStatus()
        {
            return m_stvHipStatus;
        }

        public DataGridView getDgvHip()
        {
            return m_dgvHip;
        }

        public TextBox getTxtEpoAgentStatus()
        {
            return m_txtEpoAgentStatus;
        }

        public StateViewerControl getStvEpoAgentStatus()
        {
            return m_stvEpoAgentStatus;
        }

        public DataGridView getDgvEpoAgent()
        {
            return m_dgvEpoAgent;
        }
    }
}
