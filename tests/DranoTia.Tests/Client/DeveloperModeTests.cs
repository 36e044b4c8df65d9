/*
 * Checks that the client started with the -dev argument lists a signing run in its developer
 * window. DeveloperWindowReader is created inside the client's domain through
 * ClientHost.CreateInClient, so each Rows call runs there and reads the client's own open forms.
 * The test sends a sign command, then polls Rows until the entity row shows up and checks both
 * kinds of rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrineLia.WinClient.WinCore.DeveloperTools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DranoTia.Tests.Client
{
    /// <summary>
    /// Reads the developer mode window inside the client's domain.
    /// </summary>
    public class DeveloperWindowReader : MarshalByRefObject
    {
        public string[] Rows(string entityId)
        {
            var form = Application.OpenForms.OfType<DeveloperModeForm>().Single();
            var tabs = form.Controls.OfType<TabControl>().Single();
            // Grid cells are read on the form's UI thread through Invoke. The first tab gives rows
            // as "entity <WorkflowId> <ActualState>" and the second as "notification <Name>", both
            // kept only where the EntityId cell equals the argument.
            return (string[])form.Invoke((Func<string[]>)(() =>
                GridRows(tabs.TabPages[0], entityId).Select(row => "entity " + row.Cells["WorkflowId"].Value + " " + row.Cells["ActualState"].Value)
                    .Concat(GridRows(tabs.TabPages[1], entityId).Select(row => "notification " + row.Cells["Name"].Value)).ToArray()));
        }

        private static IEnumerable<DataGridViewRow> GridRows(TabPage page, string entityId)
        {
            // Expects each tab's first control to be a SplitContainer whose first panel holds the
            // grid as its first control; any other layout throws here.
            var grid = (DataGridView)((SplitContainer)page.Controls[0]).Panel1.Controls[0];
            return grid.Rows.Cast<DataGridViewRow>().Where(row => (string)row.Cells["EntityId"].Value == entityId);
        }
    }

    public class DeveloperModeTests
    {
        [Fact]
        public void Developer_window_shows_the_entity_and_the_notifications_of_a_signing_run()
        {
            var penFile = Path.Combine(Path.GetTempPath(), "dranotia-pen-" + Guid.NewGuid().ToString("N") + ".txt");
            // Three samples and then a tap at the Cancel position that LocalSigningTests uses, so
            // the reply's SignState is 1.
            File.WriteAllText(penFile, "stroke 300,300 320,310 340,330\nwait 1500\ntap 114,448\n");
            Environment.SetEnvironmentVariable("DRANOTIA_PEN_FILE", penFile);
            using (var client = ClientHost.Start(null, "-dev"))
            {
                var entityId = Guid.NewGuid().ToString();
                var reply = client.Send(LocalSigningTests.SignCommand(entityId));
                Assert.Equal(1, (int)JObject.Parse(reply)["SignState"]);

                var reader = client.CreateInClient<DeveloperWindowReader>();
                string[] rows = null;
                SpinWait.SpinUntil(() => (rows = reader.Rows(entityId)).Contains("entity IxnezoWinClient:LegacySignDocumentWorkflow Signing"), 10000);
                Assert.Contains("entity IxnezoWinClient:LegacySignDocumentWorkflow Signing", rows);
                Assert.Contains("notification SigningCanceled", rows);
            }
        }
    }
}
