/*
 * Drives MainForm and NameserverInfoForm without a user. Reflection reads private controls and
 * fields by name, sets fields, and invokes private click handlers with a null sender. The async
 * handlers call FakeCloudflareServer, and PumpUntil runs the message loop until their
 * continuations have updated the controls. The tests cover connecting and choosing an account,
 * zone paging labels, formatting of the DNS record grid, the nameserver window, and when viewing
 * the created zone switches tabs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CloudflareZoneImporter.Import;
using CloudflareZoneImporter.Models;
using Xunit;

namespace CloudflareZoneImporter.Tests
{
    /// <summary>
    /// Creates the real forms on the test display and runs their handlers as the controls would.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field shows up here as a
        /// NullReferenceException, not an assertion failure.
        /// </summary>
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void SetField(object form, string name, object value)
        {
            form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }

        /// <summary>
        /// Handlers get a null sender and EventArgs.Empty, so any handler that reads its sender
        /// sees null.
        /// </summary>
        private static void Click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Runs the form's message loop until the condition holds, so awaited continuations of the
        /// handlers come back to the form's thread as they do in the program.
        /// </summary>
        private static void PumpUntil(Func<bool> condition)
        {
            // The condition is checked before each pump, so a state already reached returns at
            // once; each wait is limited to 20 seconds.
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "The form did not reach the expected state.");
                // DoEvents runs queued messages, including posted await continuations; the short
                // sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ConnectingWithSeveralAccountsLetsTheUserChooseOneAndPageItsZones()
        {
            // Awaits in the handlers post their continuations to this context, and PumpUntil on
            // this thread then runs them; the old context is restored in finally.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                // Routing: token verification answers active, "zones" gives one zone with paging
                // for page 2 of 2 and 51 in total, and every other path gives two accounts, Beta
                // before Alfa.
                using (new FakeCloudflareServer(request => request.Path == "user/tokens/verify"
                    ? FakeCloudflareServer.Ok(new { status = "active" })
                    : request.Path == "zones"
                    ? FakeCloudflareServer.Ok(new[] { new { id = "z1", name = "example.com", status = "active" } }, FakeCloudflareServer.Paging(2, 50, 1, 51, 2))
                    : FakeCloudflareServer.Ok(
                        new[]
                        {
                            new { status = "accepted", account = new { id = "acc-2", name = "Beta" } },
                            new { status = "accepted", account = new { id = "acc-1", name = "Alfa" } },
                        },
                        FakeCloudflareServer.Paging(1, 50, 2, 2, 1))))
                using (MainForm form = new MainForm())
                {
                    Label status = Field<Label>(form, "connectionStatusLabel");
                    ComboBox accounts = Field<ComboBox>(form, "destinationAccountComboBox");
                    TextBox filter = Field<TextBox>(form, "zoneFilterTextBox");
                    Field<TextBox>(form, "apiTokenTextBox").Text = "token";

                    // Connecting is done once the status label reads "Connesso".
                    Click(form, "connectButton_Click");
                    PumpUntil(() => status.Text == "Connesso");

                    // The token box is emptied after connecting.
                    Assert.Equal(string.Empty, Field<TextBox>(form, "apiTokenTextBox").Text);
                    // Both accounts are listed, but none is selected yet, so refreshing zones
                    // stays disabled.
                    Assert.Equal(2, accounts.Items.Count);
                    Assert.True(accounts.Enabled);
                    Assert.Null(Field<CloudflareAccountSummary>(form, "selectedDestinationAccount"));
                    Assert.False(Field<Button>(form, "refreshZonesButton").Enabled);

                    // The filter is set before choosing an account, to check that choosing one
                    // clears it.
                    filter.Text = "old filter";
                    // The server sends Beta first, yet index 1 yields acc-2, so the list does not
                    // keep the server's order.
                    accounts.SelectedIndex = 1;

                    Assert.Equal("acc-2", Field<CloudflareAccountSummary>(form, "selectedDestinationAccount").Id);
                    Assert.Equal(string.Empty, filter.Text);
                    Assert.True(Field<Button>(form, "refreshZonesButton").Enabled);

                    // The server answers page 2 of 2 with one zone out of 51; on the last page,
                    // previous is enabled and next is not.
                    Click(form, "nextZonesPageButton_Click");
                    PumpUntil(() => Field<Label>(form, "zonesPageLabel").Text == "Pagina 2 di 2");
                    Assert.Equal("1 visualizzate - 51 zone totali", Field<Label>(form, "zonesCountLabel").Text);
                    Assert.True(Field<Button>(form, "previousZonesPageButton").Enabled);
                    Assert.False(Field<Button>(form, "nextZonesPageButton").Enabled);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void DnsRecordsShowAutoTtlAndProxiedState()
        {
            // No server or synchronization context is needed, because PopulateDnsRecordViewer is
            // called directly with prepared rows.
            using (MainForm form = new MainForm())
            {
                // The cases cover a TTL of 1, which shows as "Auto", a plain TTL, a proxied true
                // and false, and a null TTL and proxied state, which both show as "-".
                DnsRecordViewResult records = new DnsRecordViewResult(
                    new[]
                    {
                        new CloudflareDnsRecordSummary("r1", "A", "example.com", "192.0.2.1", 1, true),
                        new CloudflareDnsRecordSummary("r2", "A", "www.example.com", "192.0.2.2", 300, false),
                        new CloudflareDnsRecordSummary("r3", "MX", "example.com", "mail.example.com", null, null),
                    },
                    3,
                    false);
                form.GetType().GetMethod("PopulateDnsRecordViewer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { records });

                DataGridView grid = Field<DataGridView>(form, "dnsRecordsDataGridView");
                // Cells 0 to 4 hold type, name, content, TTL and proxied state.
                Assert.Equal(new object[] { "A", "example.com", "192.0.2.1", "Auto", "Sì" }, new[] { 0, 1, 2, 3, 4 }.Select(cell => grid.Rows[0].Cells[cell].Value));
                Assert.Equal(new object[] { "300", "No" }, new[] { 3, 4 }.Select(cell => grid.Rows[1].Cells[cell].Value));
                Assert.Equal(new object[] { "-", "-" }, new[] { 3, 4 }.Select(cell => grid.Rows[2].Cells[cell].Value));
                Assert.Equal("3 record DNS visualizzati.", Field<Label>(form, "dnsRecordsStatusLabel").Text);
            }
        }

        [Fact]
        public void NameserverWindowListsTheNameserversOneALine()
        {
            // Nameservers are joined with CRLF; the copy button is enabled when there are some and
            // disabled for an empty list.
            using (NameserverInfoForm form = new NameserverInfoForm("example.com", new[] { "ada.ns.test", "bob.ns.test" }))
            {
                Assert.Equal("example.com", Field<Label>(form, "zoneNameValueLabel").Text);
                Assert.Equal("ada.ns.test\r\nbob.ns.test", Field<TextBox>(form, "nameserverTextBox").Text);
                Assert.True(Field<Button>(form, "copyNameserversButton").Enabled);
            }

            using (NameserverInfoForm form = new NameserverInfoForm("example.com", new string[0]))
            {
                Assert.Equal(string.Empty, Field<TextBox>(form, "nameserverTextBox").Text);
                Assert.False(Field<Button>(form, "copyNameserversButton").Enabled);
            }
        }

        [Fact]
        public void ViewCreatedZoneOpensTheZonesTabFilteredOnlyAfterAFailedImport()
        {
            using (MainForm form = new MainForm())
            {
                TabControl tabs = Field<TabControl>(form, "mainTabControl");
                TextBox filter = Field<TextBox>(form, "zoneFilterTextBox");
                tabs.SelectedTab = Field<TabPage>(form, "importTabPage");
                // The created-zone context and the import state are injected directly instead of
                // running an import.
                SetField(form, "createdZoneContext", new CreatedZoneContext("zone-1", "example.com", "acc-1", "pending", null));

                // After a successful import, the click leaves the import tab selected.
                SetField(form, "importSessionState", ImportSessionState.ImportSucceeded);
                Click(form, "viewCreatedZoneButton_Click");
                Assert.Same(Field<TabPage>(form, "importTabPage"), tabs.SelectedTab);

                // After a failed import, the click opens the zones tab with the filter set to the
                // zone name.
                SetField(form, "importSessionState", ImportSessionState.ImportFailed);
                Click(form, "viewCreatedZoneButton_Click");
                Assert.Same(Field<TabPage>(form, "zonesTabPage"), tabs.SelectedTab);
                Assert.Equal("example.com", filter.Text);
            }
        }
    }
}
