/*
 * Drives the plug-in through the host's mainDialog. Each test configures some test ids, starts the
 * plug-in and shows the window, then pushes results through publishTestResult. It then checks the
 * plug-in's state and each section's status text, state label and grid row count. Ids 15, 16 and
 * 14 are expected to fill the antivirus, host intrusion prevention and management agent sections.
 * xUnit creates a new instance per test, so each test has a fresh plug-in.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CatChecker.Library;
using CatChecker.Library.CatCheckerDataSet;
using CatChecker.TestLibrary;
using CatChecker.UserInterface.Main;
using Xunit;

namespace CatChecker.PluginMcafee.Tests
{
    public class PluginTests : IDisposable
    {
        private mainDialog m_dialog;
        private Plugin m_plugin = new Plugin();

        private void start(params int[] testIds)
        {
            m_dialog = new mainDialog(testIds);
            m_dialog.startPlugin(m_plugin);
            // Invoke needs the window shown.
            m_dialog.Show();
        }

        public void Dispose()
        {
            m_dialog.Dispose();
        }

        private void publish(int testId, state state, object data = null)
        {
            m_dialog.publishTestResult(testId, new TestResult { state = state, message = "test " + testId, resultData = data });
        }

        private static KeyValueDataTable oneRow()
        {
            KeyValueDataTable data = new KeyValueDataTable();
            data.Rows.Add("Engine", "5600");
            return data;
        }

        /// <summary>
        /// Within each section, index 0 is the status text, 1 the state viewer and 2 the grid.
        /// </summary>
        private Control[][] sections()
        {
            McafeePluginControl page = (McafeePluginControl)m_plugin.control;
            return new Control[][]
            {
                new Control[] { page.getTxtAntivirStatus(), page.getStvAntivirStatus(), page.getDgvAntivir() },
                new Control[] { page.getTxtHipStatus(), page.getStvHipStatus(), page.getDgvHip() },
                new Control[] { page.getTxtEpoAgentStatus(), page.getStvEpoAgentStatus(), page.getDgvEpoAgent() }
            };
        }

        private static int rows(Control[] section)
        {
            return ((DataGridView)section[2]).Rows.Count;
        }

        [Fact]
        public void hostHandsOnlyConfiguredTestsToThePlugin()
        {
            // Only 15 is configured, so the ERROR for 16 must change neither the state nor the
            // host intrusion prevention grid.
            start(15);
            publish(16, state.ERROR, oneRow());
            Assert.Equal(state.INIT, m_plugin.state);
            Assert.Equal(0, rows(sections()[1]));

            publish(15, state.OK);
            Assert.Equal(state.OK, m_plugin.state);
            Assert.Equal("test 15", sections()[0][0].Text);
        }

        [Theory]
        [InlineData(15, 0)]
        [InlineData(16, 1)]
        [InlineData(14, 2)]
        public void aResultFillsOnlyItsOwnSection(int testId, int filled)
        {
            start(15, 16, 14);
            // For example, testId 16 with filled 1 expects only the second section to show "test
            // 16", ERROR and one row, while the other two stay empty and INIT.
            publish(testId, state.ERROR, oneRow());
            Assert.Equal("Mcafee", ((TabControl)m_dialog.Controls[0]).TabPages[0].Text);
            for (int i = 0; i < 3; i++)
            {
                Control[] section = sections()[i];
                Assert.Equal(i == filled ? "test " + testId : "", section[0].Text);
                Assert.Equal(i == filled ? "ERROR" : "INIT", section[1].Text);
                Assert.Equal(i == filled ? 1 : 0, rows(section));
            }
        }

        /// <summary>
        /// Arguments are expected, first, second: INCOMPLETE then OK must end OK, UNKNOWN then OK
        /// must stay UNKNOWN, UNKNOWN then ERROR must end ERROR, and OK then ERROR must stay OK.
        /// </summary>
        [Theory]
        [InlineData(state.OK, state.INCOMPLETE, state.OK)]
        [InlineData(state.UNKNOWN, state.UNKNOWN, state.OK)]
        [InlineData(state.ERROR, state.UNKNOWN, state.ERROR)]
        [InlineData(state.OK, state.OK, state.ERROR)]
        public void stateFollowsTheUpdateRules(state expected, state first, state second)
        {
            start(15, 16);
            publish(15, first);
            Assert.Equal(first, m_plugin.state);
            publish(16, second);
            Assert.Equal(expected, m_plugin.state);
        }

        [Fact]
        public void resetUIEmptiesThePageAndLetsTheNextResultSetTheState()
        {
            start(15, 16, 14);
            publish(15, state.OK, oneRow());
            publish(16, state.OK, oneRow());
            publish(14, state.OK, oneRow());
            m_plugin.resetUI();
            Assert.Equal(state.INIT, m_plugin.state);
            foreach (Control[] section in sections())
            {
                Assert.Equal("", section[0].Text);
                Assert.Equal("INIT", section[1].Text);
                Assert.Equal(0, rows(section));
            }

            publish(14, state.ERROR);
            Assert.Equal(state.ERROR, m_plugin.state);
        }

        [Fact]
        public void handlerErrorPathsKeepThePageAndStillMoveTheState()
        {
            start(15, 16, 14);
            publish(15, state.INCOMPLETE, oneRow());
            // A result without data updates the state label but is expected to leave the earlier
            // row in the grid.
            publish(15, state.UNKNOWN);
            Assert.Equal("UNKNOWN", sections()[0][1].Text);
            Assert.Equal(1, rows(sections()[0]));

            // The logger writes errors to Console.Error, so it is swapped for a StringWriter and
            // restored in finally even if publish throws.
            TextWriter stderr = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                // A string instead of a KeyValueDataTable: the failed cast must be logged rather
                // than thrown, the status text must stay empty, and the state must still become
                // ERROR.
                publish(16, state.ERROR, "not a table");
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Contains("InvalidCastException", log.ToString());
            Assert.Equal("", sections()[1][0].Text);
            Assert.Equal(state.ERROR, m_plugin.state);

            m_plugin.resetUI();
            // With the window closed after the reset, the next result must still move the state
            // from INIT to OK.
            m_dialog.Close();
            publish(14, state.OK);
            Assert.Equal(state.OK, m_plugin.state);
        }
    }
}
