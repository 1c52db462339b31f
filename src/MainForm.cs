/*
 * Drives the whole import workflow: connecting with an API token, choosing a destination account,
 * browsing that account's zones and their DNS records, previewing a BIND file, creating the zone
 * on Cloudflare, and then uploading the same file bytes. Two state machines, connectionState and
 * importSessionState, plus several in-progress flags, decide which controls are enabled; every
 * handler changes state and then calls ApplyConnectionState, which refreshes the account, import
 * and zone-browser panels in turn. A preview records the file's path, length, last write time and
 * SHA-256 hash, and each later step re-reads the file and refuses to continue if any of these has
 * changed. Any write whose outcome is unclear is checked once and never repeated automatically.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudflareZoneImporter.Bind;
using CloudflareZoneImporter.Cloudflare;
using CloudflareZoneImporter.Import;
using CloudflareZoneImporter.Models;

namespace CloudflareZoneImporter
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Page size passed to GetZonesAsync; the paging labels and buttons work from the page and
        /// page totals that come back.
        /// </summary>
        private const int ZonesPerPage = 50;
        /// <summary>
        /// Upper bound on DNS records requested for the viewer; PopulateDnsRecordViewer compares
        /// the reported total with it to decide whether to warn that the list is cut short.
        /// </summary>
        private const int MaxDisplayedDnsRecords = 1000;
        /// <summary>
        /// 262144 bytes, that is 256 × 1024. The messages shown to the user call this the
        /// Cloudflare import limit, and it is checked both when the preview is built and again
        /// before each write.
        /// </summary>
        private const long MaxBindImportFileSizeBytes = 262144L;

        /// <summary>
        /// One client is used for the form's whole life and is disposed in OnFormClosed;
        /// InvalidateCloudflareSession clears its authentication rather than replacing it.
        /// </summary>
        private readonly CloudflareApiClient cloudflareApiClient;
        private readonly ExportBindPreviewReader bindPreviewReader;
        /// <summary>
        /// Mirrors the items in destinationAccountComboBox, so accounts can be found by id and
        /// counted when deciding whether the combo box should be enabled.
        /// </summary>
        private readonly List<CloudflareAccountSummary> accessibleAccounts;
        /// <summary>
        /// Disconnected at start, Connecting during connectButton_Click, Connected after accounts
        /// load, and ConnectionFailed after any invalidation.
        /// </summary>
        private ConnectionState connectionState;
        /// <summary>
        /// Import workflow stage. NoFile and PreviewFailed allow picking a file; every other state
        /// locks the destination account (see IsImportSessionAccountLocked).
        /// </summary>
        private ImportSessionState importSessionState;
        /// <summary>
        /// Null whenever no usable account is chosen; most handlers bail out when it is null.
        /// </summary>
        private CloudflareAccountSummary selectedDestinationAccount;
        /// <summary>
        /// The fields from here through previewFileSha256 are a snapshot taken when the preview
        /// succeeds, and TryReadVerifiedBindFile compares the file on disk against it before any
        /// upload.
        /// </summary>
        private string activeBindFilePath;
        private string activeBindZoneName;
        /// <summary>
        /// Account id captured at preview time; create and import are only enabled while the combo
        /// selection still matches it.
        /// </summary>
        private string activeImportDestinationAccountId;
        private long activeBindFileLength;
        private DateTime activeBindFileLastWriteUtc;
        /// <summary>
        /// SHA-256 of the exact bytes that were previewed; it is cleared to zeros before being
        /// released in ClearImportSessionPresentation.
        /// </summary>
        private byte[] previewFileSha256;
        private int activeBindPreviewRecordCount;
        /// <summary>
        /// Set only after CreateZoneAsync succeeds; its ZoneId and AccountId gate the import
        /// button, and it is nulled on every failure or reset.
        /// </summary>
        private CreatedZoneContext createdZoneContext;
        private DnsImportResult dnsImportResult;
        /// <summary>
        /// Last zone page shown, or null when nothing is loaded; the paging buttons and labels read
        /// Page, TotalPages and TotalCount from it.
        /// </summary>
        private PagedZoneResult currentZoneResult;
        private CloudflareZoneSummary selectedZone;
        private int currentZonesPage;
        /// <summary>
        /// These two flags keep a second request of the same kind from starting while one is
        /// awaited, and both also disable the other panels through ApplyConnectionState.
        /// </summary>
        private bool zoneRequestInProgress;
        private bool dnsRequestInProgress;
        /// <summary>
        /// True only while the existence check after a failed or unclear zone creation is running;
        /// IsZoneOperationInProgress counts it as a running operation.
        /// </summary>
        private bool zoneCreationReconciliationInProgress;
        /// <summary>
        /// Set while rows are cleared or added in code, so that zonesDataGridView_SelectionChanged
        /// ignores the selection events those changes raise.
        /// </summary>
        private bool suppressZoneSelectionChanged;
        /// <summary>
        /// Set while the combo box items or selection are changed in code, so that
        /// destinationAccountComboBox_SelectedIndexChanged does not treat those changes as a user
        /// choice.
        /// </summary>
        private bool suppressDestinationAccountSelectionChanged;

        public MainForm()
        {
            InitializeComponent();

            cloudflareApiClient = new CloudflareApiClient();
            bindPreviewReader = new ExportBindPreviewReader();
            accessibleAccounts = new List<CloudflareAccountSummary>();
            // The combo box holds CloudflareAccountSummary objects directly; these members make it
            // show Name, and SelectedItem is read as the account itself.
            destinationAccountComboBox.DisplayMember = nameof(CloudflareAccountSummary.Name);
            destinationAccountComboBox.ValueMember = nameof(CloudflareAccountSummary.Id);
            connectionState = ConnectionState.Disconnected;
            importSessionState = ImportSessionState.NoFile;
            currentZonesPage = 1;
            // Pushes the initial Disconnected/NoFile state onto every control before the form is
            // shown.
            ApplyConnectionState();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Runs after the form has closed, so no handler should still be issuing requests
            // through the client.
            cloudflareApiClient.Dispose();
            base.OnFormClosed(e);
        }

        private async void refreshZonesButton_Click(object sender, EventArgs e)
        {
            // Reloads the page being shown, with whatever text is currently in the filter box.
            await LoadZonesPageAsync(currentZonesPage);
        }

        private async void viewRecordsButton_Click(object sender, EventArgs e)
        {
            // Also re-checked here because the button can still be clicked in the moment before
            // ApplyConnectionState disables it, and an await is about to happen.
            if (connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                selectedZone == null ||
                dnsRequestInProgress)
            {
                return;
            }

            // The zone and account are captured before the await, so that the response can be
            // checked against whatever is selected once it arrives.
            CloudflareZoneSummary requestedZone = selectedZone;
            string requestedAccountId = selectedDestinationAccount.Id;
            // Setting this before ApplyConnectionState disables the zone browser, account combo
            // and connect button for the whole request.
            dnsRequestInProgress = true;
            dnsRecordsDataGridView.Rows.Clear();
            dnsRecordsStatusLabel.Text = "Caricamento record DNS in corso...";
            ApplyConnectionState();

            try
            {
                // Asks for at most MaxDisplayedDnsRecords records; the result may report a total
                // larger than the number of records returned.
                DnsRecordViewResult recordResult = await cloudflareApiClient.GetDnsRecordsAsync(requestedZone.Id, MaxDisplayedDnsRecords);
                // If, during the await, the connection dropped or the user picked another account
                // or zone, the response belongs to a selection that is no longer shown, so it is
                // discarded. Zone ids are compared exactly, while account ids are compared
                // case-insensitively.
                if (connectionState != ConnectionState.Connected ||
                    selectedDestinationAccount == null ||
                    !string.Equals(selectedDestinationAccount.Id, requestedAccountId, StringComparison.OrdinalIgnoreCase) ||
                    selectedZone == null ||
                    !string.Equals(selectedZone.Id, requestedZone.Id, StringComparison.Ordinal))
                {
                    return;
                }

                PopulateDnsRecordViewer(recordResult);
            }
            catch (CloudflareApiException exception)
            {
                // Authentication failures end the whole session there; other API failures only
                // show a message.
                HandleDnsRecordRequestFailure(exception);
            }
            catch (Exception)
            {
                // Any other exception (for example a response that cannot be read) leaves the
                // viewer empty with its default hint text.
                ClearDnsRecordViewer();
                ShowSafeError(
                    "Errore nel caricamento dei record DNS",
                    "La risposta ricevuta non può essere elaborata in modo sicuro. Riprovare.");
            }
            finally
            {
                // Runs on every path, including the discard above, so the browser controls are
                // always enabled again.
                dnsRequestInProgress = false;
                ApplyConnectionState();
            }
        }

        private void PopulateDnsRecordViewer(DnsRecordViewResult recordResult)
        {
            // Clears again because the viewer may have been repopulated between the request
            // starting and this call.
            dnsRecordsDataGridView.Rows.Clear();

            foreach (CloudflareDnsRecordSummary record in recordResult.Records)
            {
                dnsRecordsDataGridView.Rows.Add(
                    record.RecordType,
                    record.Name,
                    record.Content,
                    FormatDnsTtl(record.Ttl),
                    FormatProxied(record.Proxied));
            }

            // Three outcomes for the status text. With a total of 1500 and the cap of 1000, the
            // first branch names both numbers. With no total, the text depends on IsTruncated.
            // Otherwise the known total is shown, or "0 record DNS." when it is zero.
            if (recordResult.TotalCount.HasValue && recordResult.TotalCount.Value > MaxDisplayedDnsRecords)
            {
                dnsRecordsStatusLabel.Text =
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Questa zona contiene {0} record DNS. La visualizzazione è limitata ai primi {1} record. Per consultare l'elenco completo utilizzare Cloudflare.",
                        recordResult.TotalCount.Value,
                        MaxDisplayedDnsRecords);
            }
            else if (!recordResult.TotalCount.HasValue)
            {
                // Without a total, the count shown is the number of rows actually received, and
                // IsTruncated alone decides whether to warn that the list may be incomplete.
                dnsRecordsStatusLabel.Text = recordResult.IsTruncated
                    ? string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} record DNS visualizzati. Totale complessivo non disponibile; l'elenco potrebbe essere incompleto. Per consultare l'elenco completo utilizzare Cloudflare.",
                        recordResult.Records.Count)
                    : string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} record DNS visualizzati. Totale complessivo non disponibile.",
                        recordResult.Records.Count);
            }
            else
            {
                // In this branch the total is known and does not exceed the cap, so the reported
                // total is used rather than the number of rows.
                dnsRecordsStatusLabel.Text = recordResult.TotalCount.Value == 0
                    ? "0 record DNS."
                    : string.Format(CultureInfo.InvariantCulture, "{0} record DNS visualizzati.", recordResult.TotalCount.Value);
            }
        }

        /// <summary>
        /// Null gives "-", 1 gives "Auto", and any other value is printed invariantly, so 3600
        /// gives "3600".
        /// </summary>
        private static string FormatDnsTtl(int? ttl)
        {
            if (!ttl.HasValue)
            {
                return "-";
            }

            return ttl.Value == 1 ? "Auto" : ttl.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null gives "-" so that records without a proxied flag differ from ones explicitly not
        /// proxied.
        /// </summary>
        private static string FormatProxied(bool? proxied)
        {
            if (!proxied.HasValue)
            {
                return "-";
            }

            return proxied.Value ? "Sì" : "No";
        }

        private async void searchZonesButton_Click(object sender, EventArgs e)
        {
            // A new search always starts from page 1, because the filter can change the number of
            // pages.
            await LoadZonesPageAsync(1);
        }

        private async void clearZoneFilterButton_Click(object sender, EventArgs e)
        {
            // Clearing the filter also returns to page 1, since the old page number may not exist
            // in the unfiltered list.
            zoneFilterTextBox.Clear();
            await LoadZonesPageAsync(1);
        }

        private async void previousZonesPageButton_Click(object sender, EventArgs e)
        {
            // Only enabled while Page > 1, so this does not ask for page 0 from the UI.
            await LoadZonesPageAsync(currentZonesPage - 1);
        }

        private async void nextZonesPageButton_Click(object sender, EventArgs e)
        {
            // Only enabled while Page < TotalPages; LoadZonesPageAsync still clamps if the total
            // shrank in the meantime.
            await LoadZonesPageAsync(currentZonesPage + 1);
        }

        private async void zoneFilterTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }

            // Marks the Enter key as handled so that the text box does not process it, and then
            // runs the same page-1 search as the Cerca button.
            e.SuppressKeyPress = true;
            await LoadZonesPageAsync(1);
        }

        /// <summary>
        /// Tracks the single selected zone row and resets the record viewer whenever the selection
        /// changes, so records from the previous zone are never left showing under a different
        /// selection.
        /// </summary>
        private void zonesDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (suppressZoneSelectionChanged)
            {
                return;
            }

            // MultiSelect is off in the designer, so Count is 0 or 1 in practice; anything else,
            // or no connection or account, means no zone is selected.
            if (connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                zonesDataGridView.SelectedRows.Count != 1)
            {
                selectedZone = null;
            }
            else
            {
                // Each row's Tag holds the zone object set when the page was loaded; the "as" cast
                // gives null for a row without one.
                selectedZone = zonesDataGridView.SelectedRows[0].Tag as CloudflareZoneSummary;
            }

            ClearDnsRecordViewer();
            ApplyZoneBrowserState();
        }

        /// <summary>
        /// Loads one page of zones for the selected account with the current filter. It guards
        /// against overlapping calls, clamps pages past the end, discards results if the account
        /// changed meanwhile, and fills the grid without firing selection events.
        /// </summary>
        private async Task LoadZonesPageAsync(int requestedPage)
        {
            if (connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                zoneRequestInProgress)
            {
                return;
            }

            // Captured before the await, so that the result can be matched to the account that was
            // selected when the request was made.
            string requestedAccountId = selectedDestinationAccount.Id;
            zoneRequestInProgress = true;
            // Clears the old selection and the record viewer right away, so nothing from the
            // previous page can be acted on while the request runs.
            ClearZoneSelection();
            ApplyConnectionState();

            try
            {
                // The filter text is read here from the text box, so whatever is typed at click
                // time becomes the query.
                PagedZoneResult zoneResult = await cloudflareApiClient.GetZonesAsync(
                    requestedAccountId,
                    zoneFilterTextBox.Text,
                    requestedPage,
                    ZonesPerPage);

                // Handles a page that no longer exists: asking for page 4 when TotalPages is 3
                // fetches page 3 instead. A TotalPages of 0 (no zones at all) keeps the first
                // result as it is.
                if (zoneResult.TotalPages > 0 && requestedPage > zoneResult.TotalPages)
                {
                    zoneResult = await cloudflareApiClient.GetZonesAsync(
                        requestedAccountId,
                        zoneFilterTextBox.Text,
                        zoneResult.TotalPages,
                        ZonesPerPage);
                }

                // The page is dropped if another account became selected, or the session was
                // invalidated, while the request was running.
                if (selectedDestinationAccount == null ||
                    !string.Equals(selectedDestinationAccount.Id, requestedAccountId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                currentZoneResult = zoneResult;
                // Taken from the result rather than from requestedPage, so that clamping and
                // server-side adjustments are reflected.
                currentZonesPage = currentZoneResult.Page;

                // Without this flag, clearing and adding rows would raise SelectionChanged and set
                // selectedZone from the rows being rebuilt.
                suppressZoneSelectionChanged = true;
                try
                {
                    zonesDataGridView.Rows.Clear();
                    foreach (CloudflareZoneSummary zone in currentZoneResult.Items)
                    {
                        int rowIndex = zonesDataGridView.Rows.Add(zone.DomainName, zone.Status);
                        // The zone object is stored on the row so that the selection handler can
                        // read it back without looking it up again.
                        zonesDataGridView.Rows[rowIndex].Tag = zone;
                    }
                    // The grid can select the first row by itself after rows are added; clearing
                    // it means the user must pick a zone explicitly.
                    zonesDataGridView.ClearSelection();
                }
                finally
                {
                    suppressZoneSelectionChanged = false;
                }

                // Resets selectedZone and the viewer text once the new rows are in place, while
                // the handler is active again.
                ClearZoneSelection();
                UpdateZonePagingLabels();
            }
            catch (CloudflareApiException exception)
            {
                HandleZoneRequestFailure(exception);
            }
            catch (Exception)
            {
                // An unexpected exception wipes the zone list instead of leaving a stale page that
                // no longer matches the labels.
                ClearZoneResults();
                ShowSafeError(
                    "Errore nel caricamento delle zone",
                    "La risposta ricevuta non può essere elaborata in modo sicuro. Riprovare.");
            }
            finally
            {
                // Always releases the guard and re-enables the controls, even after the early
                // return for a changed account.
                zoneRequestInProgress = false;
                ApplyConnectionState();
            }
        }

        /// <summary>
        /// Drops the current zone choice both in the field and in the grid, and resets the DNS
        /// viewer to match.
        /// </summary>
        private void ClearZoneSelection()
        {
            selectedZone = null;
            zonesDataGridView.ClearSelection();
            ClearDnsRecordViewer();
        }

        /// <summary>
        /// Empties the DNS record grid and sets a hint that fits the current state: not connected,
        /// no account, or waiting for a zone to be chosen. The checks run in that order, so the
        /// first condition that applies decides the text.
        /// </summary>
        private void ClearDnsRecordViewer()
        {
            dnsRecordsDataGridView.Rows.Clear();
            if (connectionState != ConnectionState.Connected)
            {
                dnsRecordsStatusLabel.Text = "Connettersi a Cloudflare per visualizzare i record DNS.";
                return;
            }

            if (selectedDestinationAccount == null)
            {
                dnsRecordsStatusLabel.Text = "Selezionare l'account di destinazione per visualizzare i record DNS.";
                return;
            }

            dnsRecordsStatusLabel.Text = "Selezionare una zona e scegliere Visualizza record.";
        }

        /// <summary>
        /// With no page loaded the labels show placeholders; otherwise they show, for example,
        /// "Pagina 2 di 5" and "50 visualizzate - 230 zone totali".
        /// </summary>
        private void UpdateZonePagingLabels()
        {
            if (currentZoneResult == null)
            {
                zonesPageLabel.Text = "Pagina -";
                zonesCountLabel.Text = "Nessuna zona caricata";
                return;
            }

            zonesPageLabel.Text = string.Format(
                CultureInfo.InvariantCulture,
                "Pagina {0} di {1}",
                currentZoneResult.Page,
                currentZoneResult.TotalPages);

            zonesCountLabel.Text = string.Format(
                CultureInfo.InvariantCulture,
                "{0} visualizzate - {1} zone totali",
                currentZoneResult.Items.Count,
                currentZoneResult.TotalCount);
        }

        /// <summary>
        /// Resets all zone browsing state to empty and page 1. It calls no state refresher, so
        /// ApplyZoneBrowserState can call it without recursing.
        /// </summary>
        private void ClearZoneResults()
        {
            currentZoneResult = null;
            currentZonesPage = 1;
            selectedZone = null;

            // Clearing rows can move the selection, so the selection handler is muted while it
            // happens.
            suppressZoneSelectionChanged = true;
            try
            {
                zonesDataGridView.Rows.Clear();
            }
            finally
            {
                suppressZoneSelectionChanged = false;
            }

            ClearDnsRecordViewer();
            UpdateZonePagingLabels();
        }

        /// <summary>
        /// Any zone-list API failure empties the list first, so that an error never leaves a partly
        /// valid page.
        /// </summary>
        private void HandleZoneRequestFailure(CloudflareApiException exception)
        {
            ClearZoneResults();

            // A rejected token invalidates the session, which clears the accounts and disables the
            // browser, instead of letting the user keep retrying with the same token.
            if (exception.FailureKind == CloudflareFailureKind.Authentication)
            {
                InvalidateCloudflareSession();
                ShowSafeError(
                    "Sessione Cloudflare non valida",
                    "Il token non è più autorizzato ad accedere alle zone. Verificare il token e connettersi nuovamente.");
                return;
            }

            ShowSafeError("Errore nel caricamento delle zone", GetSafeCloudflareFailureMessage(exception));
        }

        /// <summary>
        /// Same policy as HandleZoneRequestFailure, but the zone list is kept and only the record
        /// viewer is reset.
        /// </summary>
        private void HandleDnsRecordRequestFailure(CloudflareApiException exception)
        {
            ClearDnsRecordViewer();

            if (exception.FailureKind == CloudflareFailureKind.Authentication)
            {
                InvalidateCloudflareSession();
                ShowSafeError(
                    "Sessione Cloudflare non valida",
                    "Il token non è più autorizzato ad accedere ai record DNS. Verificare il token e connettersi nuovamente.");
                return;
            }

            ShowSafeError("Errore nel caricamento dei record DNS", GetSafeCloudflareFailureMessage(exception));
        }

        /// <summary>
        /// Enables the zone browser controls only when connected, with an account chosen, and with
        /// no zone, record or import operation running. It then drops stale results if the
        /// connection or account is gone.
        /// </summary>
        private void ApplyZoneBrowserState()
        {
            bool connected = connectionState == ConnectionState.Connected;
            bool accountSelected = selectedDestinationAccount != null;
            bool hasZonePage = currentZoneResult != null;
            // IsZoneOperationInProgress is included so that browsing is frozen while a zone is
            // being checked, created or imported into.
            bool operationsAvailable = connected &&
                                       accountSelected &&
                                       !zoneRequestInProgress &&
                                       !dnsRequestInProgress &&
                                       !IsZoneOperationInProgress();

            refreshZonesButton.Enabled = operationsAvailable;
            zoneFilterTextBox.Enabled = operationsAvailable;
            searchZonesButton.Enabled = operationsAvailable;
            clearZoneFilterButton.Enabled = operationsAvailable;
            zonesDataGridView.Enabled = operationsAvailable;
            viewRecordsButton.Enabled = operationsAvailable && selectedZone != null;
            // The previous button works only past page 1, and the next button only before
            // TotalPages, so with a single page both stay disabled.
            previousZonesPageButton.Enabled = operationsAvailable && hasZonePage && currentZoneResult.Page > 1;
            nextZonesPageButton.Enabled = operationsAvailable &&
                                          hasZonePage &&
                                          currentZoneResult.Page < currentZoneResult.TotalPages;

            // This runs on every ApplyConnectionState, so losing the connection or the account
            // always empties the zone list too.
            if (!connected || !accountSelected)
            {
                ClearZoneResults();
            }
        }

        /// <summary>
        /// Reacts to the user picking an account; programmatic changes are skipped through
        /// suppressDestinationAccountSelectionChanged.
        /// </summary>
        private void destinationAccountComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressDestinationAccountSelectionChanged)
            {
                return;
            }

            // An entry with a blank Id is treated as no selection at all, so
            // selectedDestinationAccount never holds an account without an id.
            CloudflareAccountSummary account = destinationAccountComboBox.SelectedItem as CloudflareAccountSummary;
            if (account != null && string.IsNullOrWhiteSpace(account.Id))
            {
                account = null;
            }

            // Counts as a change when either side is null or the ids differ case-insensitively;
            // re-selecting the same account keeps the filter and the loaded page.
            bool accountChanged = selectedDestinationAccount == null ||
                                  account == null ||
                                  !string.Equals(selectedDestinationAccount.Id, account.Id, StringComparison.OrdinalIgnoreCase);

            selectedDestinationAccount = account;

            // On a real change the old account's filter and zones are discarded, so that zones
            // from different accounts are never mixed.
            if (accountChanged)
            {
                zoneFilterTextBox.Clear();
                ClearZoneResults();
            }

            ApplyConnectionState();
        }

        /// <summary>
        /// Loads the account list into the combo box and picks one account when the choice is
        /// clear: the account a locked import session belongs to, or the only account available.
        /// Otherwise nothing is selected and the user must choose.
        /// </summary>
        private void PopulateDestinationAccounts(IList<CloudflareAccountSummary> accounts)
        {
            accessibleAccounts.Clear();

            // Clearing the items and resetting SelectedIndex would otherwise raise
            // SelectedIndexChanged and run the account-change logic halfway through loading.
            suppressDestinationAccountSelectionChanged = true;
            try
            {
                destinationAccountComboBox.Items.Clear();
                destinationAccountComboBox.SelectedIndex = -1;

                foreach (CloudflareAccountSummary account in accounts)
                {
                    accessibleAccounts.Add(account);
                    destinationAccountComboBox.Items.Add(account);
                }
            }
            finally
            {
                suppressDestinationAccountSelectionChanged = false;
            }

            selectedDestinationAccount = null;
            CloudflareAccountSummary preselectedAccount = null;
            // A locked import session keeps the account it was previewed against. If that id is
            // not among the new accounts, nothing is selected and the import panel asks the user
            // to close the file first.
            if (IsImportSessionAccountLocked() && !string.IsNullOrWhiteSpace(activeImportDestinationAccountId))
            {
                preselectedAccount = FindAccessibleAccountById(activeImportDestinationAccountId);
            }
            else if (accessibleAccounts.Count == 1)
            {
                // With exactly one account there is no choice to make, and
                // ApplyDestinationAccountState leaves the combo box disabled.
                preselectedAccount = accessibleAccounts[0];
            }

            if (preselectedAccount != null)
            {
                selectedDestinationAccount = preselectedAccount;

                // The field is set directly, so the event is muted to avoid a second change that
                // would clear the zone filter and results.
                suppressDestinationAccountSelectionChanged = true;
                try
                {
                    destinationAccountComboBox.SelectedItem = preselectedAccount;
                }
                finally
                {
                    suppressDestinationAccountSelectionChanged = false;
                }
            }

        }

        /// <summary>
        /// Returns the first account whose id matches case-insensitively, or null if none does,
        /// including when the list is empty.
        /// </summary>
        private CloudflareAccountSummary FindAccessibleAccountById(string accountId)
        {
            foreach (CloudflareAccountSummary candidate in accessibleAccounts)
            {
                if (string.Equals(candidate.Id, accountId, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Forgets all accounts and the selection, and clears the zone browser along with them;
        /// used both before connecting and when the session is invalidated.
        /// </summary>
        private void ClearDestinationAccountState()
        {
            selectedDestinationAccount = null;
            accessibleAccounts.Clear();

            suppressDestinationAccountSelectionChanged = true;
            try
            {
                destinationAccountComboBox.SelectedIndex = -1;
                destinationAccountComboBox.Items.Clear();
            }
            finally
            {
                suppressDestinationAccountSelectionChanged = false;
            }

            zoneFilterTextBox.Clear();
            ClearZoneResults();
        }

        /// <summary>
        /// Ends the session after an authentication failure or connection error: the client forgets
        /// its credentials, the state becomes ConnectionFailed, and all account and zone data is
        /// dropped. Import session fields are left untouched.
        /// </summary>
        private void InvalidateCloudflareSession()
        {
            cloudflareApiClient.ClearAuthentication();
            // ConnectionFailed, not Disconnected, so that the status label shows an error.
            connectionState = ConnectionState.ConnectionFailed;
            ClearDestinationAccountState();
            ApplyConnectionState();
        }

        /// <summary>
        /// Opens a BIND file, builds a preview from its bytes, and records the file's identity
        /// (path, length, last write time, SHA-256) and the current account as the import session.
        /// Any failure clears the session, sets PreviewFailed and shows a message.
        /// </summary>
        private void browseBindFileButton_Click(object sender, EventArgs e)
        {
            // A new file can be picked only with no active session, or after a failed preview;
            // every other state requires Chiudi file first.
            bool canSelectFile = importSessionState == ImportSessionState.NoFile ||
                                 importSessionState == ImportSessionState.PreviewFailed;

            if (connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                !canSelectFile)
            {
                return;
            }

            // The dialog is modal, so no other handler runs until it closes.
            DialogResult result = openBindFileDialog.ShowDialog(this);
            if (result != DialogResult.OK)
            {
                return;
            }

            byte[] fileContent = null;
            try
            {
                // The full path is kept, so that later re-reads use the same absolute location
                // whatever the current directory is.
                string selectedFilePath = Path.GetFullPath(openBindFileDialog.FileName);
                long expectedLength;
                DateTime expectedLastWriteUtc;

                // FileShare.Read lets other readers in but not writers while the bytes are being
                // read.
                using (FileStream stream = new FileStream(selectedFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The size is checked before any bytes are read; a 300000-byte file is
                    // rejected here and never loaded.
                    if (stream.Length > MaxBindImportFileSizeBytes)
                    {
                        ClearImportSessionPresentation();
                        importSessionState = ImportSessionState.PreviewFailed;
                        ApplyConnectionState();
                        ShowBindFileTooLarge(false, stream.Length);
                        return;
                    }

                    expectedLength = stream.Length;
                    // The last write time is taken before reading, so that the re-check after
                    // parsing can tell whether the file changed while it was being read or parsed.
                    expectedLastWriteUtc = File.GetLastWriteTimeUtc(selectedFilePath);
                    fileContent = ReadFileBytes(stream);
                }

                byte[] previewSha256;
                using (SHA256 sha256 = SHA256.Create())
                {
                    // The hash covers the exact bytes handed to the preview reader, and
                    // TryReadVerifiedBindFile later requires the uploaded bytes to produce the
                    // same hash.
                    previewSha256 = sha256.ComputeHash(fileContent);
                }

                // Throws BindPreviewException when the content is not in the expected format; that
                // is handled below with the source line number it reports.
                ExportBindPreviewResult previewResult = bindPreviewReader.Read(fileContent);

                // Refresh re-reads the file's attributes from disk, so that the checks below
                // compare against the file as it is now.
                var currentFile = new FileInfo(selectedFilePath);
                currentFile.Refresh();

                // If the file disappeared or its length or last write time moved during reading or
                // parsing, the preview may not match the file, so the session is rejected.
                if (!currentFile.Exists ||
                    currentFile.Length != expectedLength ||
                    currentFile.LastWriteTimeUtc != expectedLastWriteUtc)
                {
                    ClearImportSessionPresentation();
                    importSessionState = ImportSessionState.PreviewFailed;
                    ApplyConnectionState();
                    ShowBindFileChangedAfterPreview();
                    return;
                }

                // These snapshot values are committed together and only after every check has
                // passed, so a failed attempt never leaves a half-filled session.
                activeBindFilePath = selectedFilePath;
                activeBindZoneName = previewResult.ZoneName;
                // From here on this account is locked to the session, and create and import stay
                // disabled unless the same account is selected.
                activeImportDestinationAccountId = selectedDestinationAccount.Id;
                activeBindFileLength = currentFile.Length;
                activeBindFileLastWriteUtc = currentFile.LastWriteTimeUtc;
                previewFileSha256 = previewSha256;
                activeBindPreviewRecordCount = previewResult.Records.Count;
                bindFilePathTextBox.Text = activeBindFilePath;
                detectedZoneLabel.Text = previewResult.ZoneName;
                PopulateBindPreview(previewResult);
                importSessionState = ImportSessionState.PreviewReady;
                ApplyConnectionState();
            }
            catch (BindPreviewException exception)
            {
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                // Passes on the line number reported by the reader, so that the message can point
                // at the failing line of the file.
                ShowBindPreviewFailure(exception.SourceLineNumber);
            }
            catch (IOException)
            {
                // Covers FileNotFoundException and the EndOfStreamException from ReadFileBytes as
                // well, because both derive from IOException.
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindFileUnavailable(false);
            }
            catch (UnauthorizedAccessException)
            {
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindFileUnavailable(false);
            }
            catch (NotSupportedException)
            {
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindFileUnavailable(false);
            }
            catch (ArgumentException)
            {
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindFileUnavailable(false);
            }
            catch (SecurityException)
            {
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindFileUnavailable(false);
            }
            catch (Exception)
            {
                // Any other failure, including one from the preview reader that is not a
                // BindPreviewException, is reported as a preview failure without a line number.
                ClearImportSessionPresentation();
                importSessionState = ImportSessionState.PreviewFailed;
                ApplyConnectionState();
                ShowBindPreviewFailure(null);
            }
            finally
            {
                // The file bytes are zeroed on every path. The preview result has already copied
                // what it needs, and the hash is kept separately.
                if (fileContent != null)
                {
                    Array.Clear(fileContent, 0, fileContent.Length);
                }
            }
        }

        /// <summary>
        /// Reads exactly fileStream.Length bytes or throws. Length is captured once, so the buffer
        /// is sized from the file at the time of the call.
        /// </summary>
        private static byte[] ReadFileBytes(FileStream fileStream)
        {
            // The callers have already capped Length at 262144 bytes, so the checked cast cannot
            // overflow in practice; if it did, it would throw rather than wrap.
            byte[] content = new byte[checked((int)fileStream.Length)];
            int totalRead = 0;

            while (totalRead < content.Length)
            {
                // Read may return fewer bytes than asked for, so the loop keeps going, each time
                // at the offset where the previous read stopped.
                int read = fileStream.Read(content, totalRead, content.Length - totalRead);
                // A zero return before the buffer is full means the file got shorter while it was
                // being read; the partial buffer is wiped before throwing.
                if (read == 0)
                {
                    Array.Clear(content, 0, content.Length);
                    throw new EndOfStreamException();
                }

                totalRead += read;
            }

            return content;
        }

        /// <summary>
        /// Fills the preview grid with one row per parsed record, in the order the reader returned
        /// them.
        /// </summary>
        private void PopulateBindPreview(ExportBindPreviewResult previewResult)
        {
            bindPreviewDataGridView.Rows.Clear();

            foreach (BindPreviewRecord record in previewResult.Records)
            {
                bindPreviewDataGridView.Rows.Add(
                    record.RecordType,
                    record.Name,
                    record.Data,
                    record.Ttl);
            }
        }

        /// <summary>
        /// The wording states that nothing was changed on Cloudflare, which holds because a preview
        /// never calls the API.
        /// </summary>
        private void ShowBindPreviewFailure(int? sourceLineNumber)
        {
            string message = "Il file selezionato non può essere interpretato con sicurezza nel formato di export previsto dall'applicazione.\r\n\r\n" +
                             "Nessuna modifica è stata effettuata su Cloudflare.\r\n\r\n" +
                             "Correggere o sostituire il file e riprovare.";

            // The line suffix is added only when the reader reported a line number.
            if (sourceLineNumber.HasValue)
            {
                message += string.Format(
                    CultureInfo.InvariantCulture,
                    "\r\n\r\nIl problema è stato rilevato alla riga {0}.",
                    sourceLineNumber.Value);
            }

            MessageBox.Show(this, message, "Impossibile generare l'anteprima", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// zoneAlreadyCreated switches the last sentence between "the zone will not be created" and
        /// "the created zone stays unchanged".
        /// </summary>
        private void ShowBindFileTooLarge(bool zoneAlreadyCreated, long currentLength)
        {
            string zoneMessage = zoneAlreadyCreated
                ? "La zona già creata rimane invariata su Cloudflare."
                : "La zona non verrà creata.";
            ShowSafeError(
                "File troppo grande per l'importazione",
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Il file selezionato è di {0} byte e supera il limite Cloudflare di {1} byte.\r\n\r\n" +
                    "Questo è un vincolo dell'importazione Cloudflare, non una convalida BIND.\r\n\r\n" +
                    "Il file non verrà modificato o troncato. {2}",
                    currentLength,
                    MaxBindImportFileSizeBytes,
                    zoneMessage));
        }

        /// <summary>
        /// Shared wording for a file that changed between preview and use; SetBindFileChangedError
        /// builds the same text for the out-parameter path.
        /// </summary>
        private void ShowBindFileChangedAfterPreview()
        {
            ShowSafeError(
                "File modificato",
                "Il file BIND è cambiato dopo la generazione dell'anteprima.\r\n\r\n" +
                "Per sicurezza l'importazione è stata bloccata.\r\n\r\n" +
                "Chiudere la sessione, selezionare nuovamente il file e verificare la nuova anteprima prima di procedere.");
        }

        /// <summary>
        /// Same zoneAlreadyCreated switch as ShowBindFileTooLarge, used when the file cannot be
        /// opened for reading.
        /// </summary>
        private void ShowBindFileUnavailable(bool zoneAlreadyCreated)
        {
            string zoneMessage = zoneAlreadyCreated
                ? "La zona già creata rimane disponibile e invariata su Cloudflare."
                : "La zona non verrà creata.";
            ShowSafeError(
                "File BIND non disponibile",
                "Il file BIND originale non esiste più oppure non può essere aperto in sola lettura.\r\n\r\n" +
                "Nessun file alternativo o contenuto dell'anteprima verrà utilizzato. " + zoneMessage);
        }

        /// <summary>
        /// Re-reads the previewed file and returns its bytes only when the path, size limit,
        /// length, last write time and SHA-256 all still match the preview snapshot. On failure it
        /// returns false with a title and message; on success the caller owns the bytes and must
        /// zero them.
        /// </summary>
        private bool TryReadVerifiedBindFile(bool zoneAlreadyCreated, out byte[] verifiedBindBytes, out string errorTitle, out string errorMessage)
        {
            verifiedBindBytes = null;
            errorTitle = null;
            errorMessage = null;

            try
            {
                // With no session there is nothing to verify; throwing FileNotFoundException sends
                // this case to the same "file not available" message as a missing file.
                if (string.IsNullOrWhiteSpace(activeBindFilePath) ||
                    previewFileSha256 == null ||
                    previewFileSha256.Length == 0)
                {
                    throw new FileNotFoundException();
                }

                var currentFile = new FileInfo(activeBindFilePath);
                currentFile.Refresh();
                if (!currentFile.Exists)
                {
                    throw new FileNotFoundException();
                }

                // Checked before comparing against the snapshot, so that a file that has grown
                // past the limit gets the specific size message and not the generic "changed" one.
                if (currentFile.Length > MaxBindImportFileSizeBytes)
                {
                    errorTitle = "File troppo grande per l'importazione";
                    errorMessage =
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Il file BIND originale è ora di {0} byte e supera il limite Cloudflare di {1} byte.\r\n\r\n" +
                            "Il file non verrà caricato, modificato o troncato. {2}",
                            currentFile.Length,
                            MaxBindImportFileSizeBytes,
                            zoneAlreadyCreated
                                ? "La zona già creata rimane invariata su Cloudflare."
                                : "La zona non verrà creata.");
                    return false;
                }

                // A cheap metadata check first: a changed length or last write time rejects the
                // file without reading it.
                if (currentFile.Length != activeBindFileLength ||
                    currentFile.LastWriteTimeUtc != activeBindFileLastWriteUtc)
                {
                    SetBindFileChangedError(out errorTitle, out errorMessage);
                    return false;
                }

                // FileShare.Read blocks writers while the bytes are read for the final comparison.
                using (FileStream stream = new FileStream(activeBindFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (stream.Length > MaxBindImportFileSizeBytes)
                    {
                        errorTitle = "File troppo grande per l'importazione";
                        errorMessage =
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Il file BIND originale è ora di {0} byte e supera il limite Cloudflare di {1} byte.\r\n\r\n" +
                                "Il file non verrà caricato, modificato o troncato. {2}",
                                stream.Length,
                                MaxBindImportFileSizeBytes,
                                zoneAlreadyCreated
                                    ? "La zona già creata rimane invariata su Cloudflare."
                                    : "La zona non verrà creata.");
                        return false;
                    }

                    // The length at open time; it is compared again after reading together with
                    // the last write time, in case the file was rewritten between the checks.
                    int expectedLength = checked((int)stream.Length);
                    byte[] currentContent = ReadFileBytes(stream);
                    // On a mismatch the bytes read so far are wiped before reporting a changed
                    // file.
                    if (stream.Length != expectedLength ||
                        File.GetLastWriteTimeUtc(activeBindFilePath) != activeBindFileLastWriteUtc)
                    {
                        Array.Clear(currentContent, 0, currentContent.Length);
                        SetBindFileChangedError(out errorTitle, out errorMessage);
                        return false;
                    }

                    byte[] currentSha256;
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        currentSha256 = sha256.ComputeHash(currentContent);
                    }

                    // The final authority: even with the same length and timestamp, any change in
                    // content changes the hash and blocks the upload.
                    bool shaMatches = Sha256ValuesEqual(previewFileSha256, currentSha256);
                    // The freshly computed hash is zeroed as soon as the comparison is done.
                    Array.Clear(currentSha256, 0, currentSha256.Length);

                    if (!shaMatches)
                    {
                        Array.Clear(currentContent, 0, currentContent.Length);
                        SetBindFileChangedError(out errorTitle, out errorMessage);
                        return false;
                    }

                    // Returned without copying; the caller now owns the buffer and must clear it.
                    verifiedBindBytes = currentContent;
                    return true;
                }
            }
            catch (IOException)
            {
                errorTitle = "File BIND non disponibile";
            }
            catch (UnauthorizedAccessException)
            {
                errorTitle = "File BIND non disponibile";
            }
            catch (ArgumentException)
            {
                errorTitle = "File BIND non disponibile";
            }
            catch (NotSupportedException)
            {
                errorTitle = "File BIND non disponibile";
            }
            catch (SecurityException)
            {
                errorTitle = "File BIND non disponibile";
            }

            // Reached only from the catch blocks above, because every path without an exception
            // returns earlier; errorTitle has already been set by the matching catch.
            errorMessage =
                "Il file BIND originale non esiste più oppure non può essere letto.\r\n\r\n" +
                "Nessun contenuto dell'anteprima verrà utilizzato. " +
                (zoneAlreadyCreated
                    ? "La zona già creata rimane invariata su Cloudflare."
                    : "La zona non verrà creata.");
            return false;
        }

        /// <summary>
        /// Byte-by-byte equality that returns false on a null array or a length mismatch, and
        /// otherwise at the first differing byte.
        /// </summary>
        private static bool Sha256ValuesEqual(byte[] expected, byte[] actual)
        {
            if (expected == null || actual == null || expected.Length != actual.Length)
            {
                return false;
            }

            for (int index = 0; index < expected.Length; index++)
            {
                if (expected[index] != actual[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the same text as ShowBindFileChangedAfterPreview, for callers that report through
        /// out parameters.
        /// </summary>
        private static void SetBindFileChangedError(out string errorTitle, out string errorMessage)
        {
            errorTitle = "File modificato";
            errorMessage = "Il file BIND è cambiato dopo la generazione dell'anteprima.\r\n\r\n" +
                           "Per sicurezza l'importazione è stata bloccata.\r\n\r\n" +
                           "Chiudere la sessione, selezionare nuovamente il file e verificare la nuova anteprima prima di procedere.";
        }

        /// <summary>
        /// Verifies the typed token, loads the accounts it can reach, and moves to Connected. Any
        /// failure, or an empty account list, invalidates the session and shows a message chosen by
        /// how far the attempt got.
        /// </summary>
        private async void connectButton_Click(object sender, EventArgs e)
        {
            // Surrounding whitespace is dropped, so a token of spaces only is treated as empty and
            // rejected without a network call.
            string apiToken = apiTokenTextBox.Text.Trim();
            if (apiToken.Length == 0)
            {
                ShowSafeError("Token richiesto", "Inserire un token API Cloudflare prima di connettersi.");
                return;
            }

            // Old accounts and zones are cleared before the request, so nothing from an earlier
            // session stays visible while Connecting.
            connectionState = ConnectionState.Connecting;
            ClearDestinationAccountState();
            ApplyConnectionState();

            bool tokenVerified = false;

            try
            {
                // If this throws, tokenVerified stays false and the failure is titled as a
                // connection error instead of an account retrieval error.
                await cloudflareApiClient.VerifyTokenAsync(apiToken);
                tokenVerified = true;

                IList<CloudflareAccountSummary> accounts = await cloudflareApiClient.GetAccessibleAccountsAsync();
                // A token that verifies but reaches no account cannot be used, so the session is
                // torn down as if authentication had failed.
                if (accounts.Count == 0)
                {
                    InvalidateCloudflareSession();
                    ShowSafeError(
                        "Nessun account disponibile",
                        "Non è stato trovato alcun account Cloudflare utilizzabile.\r\n\r\nVerificare i permessi del token e riprovare.");
                    return;
                }

                // Accounts are loaded before the state changes to Connected, so the single-account
                // preselection is already done when the controls are refreshed.
                PopulateDestinationAccounts(accounts);
                connectionState = ConnectionState.Connected;
                // The token is cleared from the text box once it is in use.
                apiTokenTextBox.Clear();
                ApplyConnectionState();
            }
            catch (CloudflareApiException exception)
            {
                InvalidateCloudflareSession();

                // Both catch paths choose the title the same way: before verification it is a
                // connection error, after it an account retrieval error.
                string title = tokenVerified ? "Impossibile recuperare gli account" : "Errore di connessione";
                ShowSafeError(title, GetSafeCloudflareFailureMessage(exception));
            }
            catch (Exception)
            {
                InvalidateCloudflareSession();

                string title = tokenVerified ? "Impossibile recuperare gli account" : "Errore di connessione";
                ShowSafeError(
                    title,
                    "Non è stato possibile verificare il token e recuperare gli account Cloudflare in modo sicuro. Riprovare.");
            }
        }

        /// <summary>
        /// Asks for confirmation with text that fits the current stage, then clears only the local
        /// session. No path here calls Cloudflare, so zones and records that were already created
        /// stay in place.
        /// </summary>
        private void closeFileButton_Click(object sender, EventArgs e)
        {
            string confirmationTitle;
            string confirmationMessage;

            // Once a zone exists remotely, the dialog says explicitly that closing will not delete
            // it. Otherwise the plain "close file" text is used.
            if (importSessionState == ImportSessionState.ZoneCreated)
            {
                // Prefers the name returned by Cloudflare, and falls back to the previewed zone
                // name when there is no creation result.
                string zoneName = createdZoneContext == null ? activeBindZoneName : createdZoneContext.ZoneName;
                confirmationTitle = "Zona già creata";
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "La zona \"{0}\" è già stata creata su Cloudflare.\r\n\r\n" +
                    "Chiudere questa sessione rimuoverà soltanto i dati locali dell'anteprima.\r\n" +
                    "La zona NON verrà eliminata da Cloudflare.\r\n\r\n" +
                    "Continuare?",
                    zoneName);
            }
            else if (importSessionState == ImportSessionState.ImportSucceeded)
            {
                confirmationTitle = "Importazione già completata";
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "La zona \"{0}\" e i relativi record importati rimarranno su Cloudflare.\r\n\r\n" +
                    "Chiudere questa sessione rimuoverà soltanto i dati locali.\r\n" +
                    "Nessuna zona o record DNS verrà eliminato.\r\n\r\n" +
                    "Continuare?",
                    activeBindZoneName);
            }
            else if (importSessionState == ImportSessionState.ImportFailed ||
                     importSessionState == ImportSessionState.ImportUnknown)
            {
                confirmationTitle = importSessionState == ImportSessionState.ImportUnknown
                    ? "Esito importazione non determinabile"
                    : "Importazione non riuscita";
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "Chiudere questa sessione rimuoverà soltanto i dati locali relativi alla zona \"{0}\".\r\n\r\n" +
                    "La zona Cloudflare e gli eventuali record DNS già presenti rimarranno invariati.\r\n" +
                    "Nessuna eliminazione verrà eseguita.\r\n\r\n" +
                    "Continuare?",
                    activeBindZoneName);
            }
            else if (importSessionState == ImportSessionState.ZoneCreationUnknown)
            {
                confirmationTitle = "Esito creazione non determinabile";
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "L'esito della creazione della zona \"{0}\" non è determinabile.\r\n\r\n" +
                    "Chiudere questa sessione rimuoverà soltanto i dati locali dell'anteprima.\r\n" +
                    "Nessuna zona verrà eliminata o modificata su Cloudflare.\r\n\r\n" +
                    "Verificare Cloudflare prima di continuare. Chiudere comunque la sessione locale?",
                    activeBindZoneName);
            }
            else
            {
                confirmationTitle = "Chiudi file";
                confirmationMessage =
                    "Chiudendo il file corrente verranno cancellati l'anteprima e i dati locali della sessione. Nessun dato verrà modificato su Cloudflare.";
            }

            DialogResult result = MessageBox.Show(
                this,
                confirmationMessage,
                confirmationTitle,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            // Any answer other than Yes, including closing the dialog, keeps the session.
            if (result != DialogResult.Yes)
            {
                return;
            }

            // Returns to NoFile, which unlocks the account combo box and the file picker.
            ResetImportSession();
        }

        /// <summary>
        /// Creates the previewed zone in the locked account. Order: confirmation, existence check,
        /// re-verifying the file, then the create call. Failures either return to PreviewReady or,
        /// when the outcome is unclear, move to ZoneCreationUnknown after one follow-up check.
        /// </summary>
        private async void createZoneButton_Click(object sender, EventArgs e)
        {
            // Repeats every condition that enables the button, including that the selected account
            // is still the one the preview was taken against.
            if (connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                !string.Equals(selectedDestinationAccount.Id, activeImportDestinationAccountId, StringComparison.OrdinalIgnoreCase) ||
                importSessionState != ImportSessionState.PreviewReady ||
                zoneRequestInProgress ||
                dnsRequestInProgress ||
                zoneCreationReconciliationInProgress ||
                string.IsNullOrWhiteSpace(activeBindZoneName))
            {
                return;
            }

            // Name and account are captured before the modal dialog and the awaits, so that later
            // changes to the fields cannot change which zone is created where.
            string zoneName = activeBindZoneName;
            string destinationAccountId = activeImportDestinationAccountId;
            string destinationAccountName = selectedDestinationAccount.Name;

            DialogResult confirmation = MessageBox.Show(
                this,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Stai per creare realmente la zona \"{0}\" nell'account Cloudflare \"{1}\".\r\n\r\n" +
                    "In questa fase il file BIND NON verrà ancora importato.\r\n\r\n" +
                    "Vuoi continuare?",
                    zoneName,
                    destinationAccountName),
                "Conferma creazione zona",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (confirmation != DialogResult.Yes)
            {
                return;
            }

            // This state counts as a running operation, which disables the other buttons and the
            // account choice during the check.
            importSessionState = ImportSessionState.CheckingZoneAvailability;
            ApplyConnectionState();

            bool zoneExists;
            try
            {
                zoneExists = await cloudflareApiClient.ZoneExistsByExactNameAsync(destinationAccountId, zoneName);
            }
            catch (CloudflareApiException exception)
            {
                // A failed check returns to PreviewReady so that creation can be tried again;
                // without a definite answer no zone is created.
                importSessionState = ImportSessionState.PreviewReady;

                // On an authentication failure InvalidateCloudflareSession refreshes the controls
                // itself, so the else branch does so only for other failures.
                if (exception.FailureKind == CloudflareFailureKind.Authentication)
                {
                    InvalidateCloudflareSession();
                }
                else
                {
                    ApplyConnectionState();
                }

                ShowZoneAvailabilityFailure(exception);
                return;
            }
            catch (Exception)
            {
                importSessionState = ImportSessionState.PreviewReady;
                ApplyConnectionState();

                ShowZoneAvailabilityFailure(null);
                return;
            }

            // An existing zone stops the workflow in ZoneAlreadyExists; nothing has been written
            // to Cloudflare at this point.
            if (zoneExists)
            {
                ShowZoneAlreadyExists(zoneName);
                return;
            }

            byte[] verifiedBindBytes;
            string readErrorTitle;
            string readErrorMessage;
            // The file is verified before creating the zone, so a changed or missing file stops
            // the process before anything is written to Cloudflare.
            if (!TryReadVerifiedBindFile(false, out verifiedBindBytes, out readErrorTitle, out readErrorMessage))
            {
                importSessionState = ImportSessionState.PreviewReady;
                ApplyConnectionState();
                ShowSafeError(readErrorTitle, readErrorMessage);
                return;
            }

            // The zone creation call needs only the name, so the verified bytes are wiped at once;
            // the import step reads and verifies the file again.
            Array.Clear(verifiedBindBytes, 0, verifiedBindBytes.Length);

            // Up to here nothing has been written; from CreatingZone on, a failure may leave a
            // zone behind.
            importSessionState = ImportSessionState.CreatingZone;
            ApplyConnectionState();

            try
            {
                CreatedZoneContext createdZone = await cloudflareApiClient.CreateZoneAsync(destinationAccountId, zoneName);
                createdZoneContext = createdZone;
                importSessionState = ImportSessionState.ZoneCreated;
                ApplyConnectionState();
                ShowZoneCreated(createdZone);
            }
            catch (CloudflareApiException exception)
            {
                createdZoneContext = null;

                // Network, timeout, invalid response and HTTP 5xx failures might have created the
                // zone anyway, so they go to the ambiguous path; other API errors go to the
                // explicit failure path.
                if (IsAmbiguousZoneCreationFailure(exception))
                {
                    await HandleAmbiguousZoneCreationAsync(destinationAccountId, zoneName, exception);
                }
                else
                {
                    await HandleExplicitZoneCreationFailureAsync(destinationAccountId, zoneName, exception);
                }
            }
            catch (Exception)
            {
                // An unexpected exception during the write is treated as unclear, because the
                // request may already have reached Cloudflare.
                createdZoneContext = null;
                await HandleAmbiguousZoneCreationAsync(destinationAccountId, zoneName, null);
            }
        }

        /// <summary>
        /// Uploads the verified BIND bytes into the created zone, either as the first attempt from
        /// ZoneCreated or as a retry from ImportFailed. A definite rejection allows another retry;
        /// an unclear outcome moves to ImportUnknown, where no retry is offered.
        /// </summary>
        private async void importBindButton_Click(object sender, EventArgs e)
        {
            // Only ImportFailed, a definite rejection, can be retried; ImportUnknown is left out
            // because the earlier upload may have succeeded.
            bool retryingFailedImport = importSessionState == ImportSessionState.ImportFailed;

            // Requires the zone to belong to both the selected account and the account locked at
            // preview, so the upload cannot target a zone in another account.
            if ((importSessionState != ImportSessionState.ZoneCreated && !retryingFailedImport) ||
                connectionState != ConnectionState.Connected ||
                selectedDestinationAccount == null ||
                createdZoneContext == null ||
                string.IsNullOrWhiteSpace(createdZoneContext.ZoneId) ||
                string.IsNullOrWhiteSpace(activeBindFilePath) ||
                !string.Equals(selectedDestinationAccount.Id, createdZoneContext.AccountId, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(activeImportDestinationAccountId, createdZoneContext.AccountId, StringComparison.OrdinalIgnoreCase) ||
                zoneRequestInProgress ||
                dnsRequestInProgress ||
                IsZoneOperationInProgress())
            {
                return;
            }

            string confirmationMessage;
            if (retryingFailedImport)
            {
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "Stai per ripetere manualmente l'importazione DNS nella zona \"{0}\".\r\n\r\n" +
                    "Cloudflare ha già elaborato una precedente richiesta di importazione. L'applicazione non può presumere che nessun record sia stato aggiunto.\r\n\r\n" +
                    "Cloudflare limita le importazioni a tre richieste al minuto per utente.\r\n\r\n" +
                    "Verrà inviato nuovamente il file BIND originale con proxied=false.\r\n\r\n" +
                    "Vuoi continuare?",
                    createdZoneContext.ZoneName);
            }
            else
            {
                confirmationMessage = string.Format(
                    CultureInfo.InvariantCulture,
                    "Stai per importare realmente i record DNS nella zona \"{0}\".\r\n\r\n" +
                    "Verrà inviato a Cloudflare il file BIND originale selezionato.\r\n" +
                    "I record importabili verranno richiesti come NON proxied.\r\n\r\n" +
                    "Vuoi continuare?",
                    createdZoneContext.ZoneName);
            }

            DialogResult confirmation = MessageBox.Show(
                this,
                confirmationMessage,
                "Conferma importazione DNS",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (confirmation != DialogResult.Yes)
            {
                return;
            }

            byte[] verifiedBindBytes;
            string readErrorTitle;
            string readErrorMessage;
            // zoneAlreadyCreated = true makes the error text say that the existing zone is left
            // unchanged. The state is not changed here, so the user can fix the file situation and
            // press the button again.
            if (!TryReadVerifiedBindFile(true, out verifiedBindBytes, out readErrorTitle, out readErrorMessage))
            {
                ShowSafeError(readErrorTitle, readErrorMessage);
                return;
            }

            // dnsImportResult is reset before the call, so a result from an earlier attempt can
            // never be shown for this one.
            importSessionState = ImportSessionState.ImportingBind;
            dnsImportResult = null;
            ApplyConnectionState();

            try
            {
                // The inner try/finally zeros the uploaded bytes whether the upload returns or
                // throws, before the outer catch blocks run.
                try
                {
                    dnsImportResult = await cloudflareApiClient.ImportDnsRecordsAsync(
                        createdZoneContext.ZoneId,
                        Path.GetFileName(activeBindFilePath),
                        verifiedBindBytes);
                }
                finally
                {
                    Array.Clear(verifiedBindBytes, 0, verifiedBindBytes.Length);
                }

                importSessionState = ImportSessionState.ImportSucceeded;
                ApplyConnectionState();
                ShowDnsImportSucceeded(dnsImportResult);

                // After a successful import, a non-modal window owned by this form shows the zone
                // name and the name servers returned when the zone was created.
                var nameserverForm = new NameserverInfoForm(createdZoneContext.ZoneName, createdZoneContext.AssignedNameServers);
                nameserverForm.Show(this);
            }
            catch (CloudflareApiException exception)
            {
                dnsImportResult = null;

                // An unclear outcome goes to ImportUnknown, which disables the import button; only
                // a definite rejection goes to ImportFailed, which offers a retry.
                if (IsAmbiguousDnsImportFailure(exception))
                {
                    importSessionState = ImportSessionState.ImportUnknown;
                    ApplyConnectionState();
                    ShowDnsImportUnknown(exception);
                }
                else
                {
                    importSessionState = ImportSessionState.ImportFailed;

                    // Authentication failures also end the session, and
                    // InvalidateCloudflareSession refreshes the controls in that case.
                    if (exception.FailureKind == CloudflareFailureKind.Authentication)
                    {
                        InvalidateCloudflareSession();
                    }
                    else
                    {
                        ApplyConnectionState();
                    }

                    ShowDnsImportFailure(exception);
                }
            }
            catch (Exception)
            {
                // Non-API exceptions are treated as unclear, because the upload may already have
                // been accepted.
                dnsImportResult = null;
                importSessionState = ImportSessionState.ImportUnknown;
                ApplyConnectionState();
                ShowDnsImportUnknown(null);
            }
        }

        /// <summary>
        /// After a failed or unclear import, switches to the zone tab and puts the created zone's
        /// name in the filter. It sends no request; the zones load when the user searches or
        /// refreshes.
        /// </summary>
        private void viewCreatedZoneButton_Click(object sender, EventArgs e)
        {
            if ((importSessionState != ImportSessionState.ImportFailed &&
                 importSessionState != ImportSessionState.ImportUnknown) ||
                createdZoneContext == null)
            {
                return;
            }

            mainTabControl.SelectedTab = zonesTabPage;
            zoneFilterTextBox.Text = createdZoneContext.ZoneName;
            ClearZoneSelection();
        }

        /// <summary>
        /// Counts are added only when Cloudflare reported them, so missing values never show up as
        /// zero.
        /// </summary>
        private void ShowDnsImportSucceeded(DnsImportResult importResult)
        {
            string message = "Importazione DNS completata da Cloudflare.";

            if (importResult != null)
            {
                if (importResult.TotalRecordsParsed.HasValue)
                {
                    message += string.Format(
                        CultureInfo.InvariantCulture,
                        "\r\n\r\nRecord analizzati: {0}",
                        importResult.TotalRecordsParsed.Value);
                }

                if (importResult.RecordsAdded.HasValue)
                {
                    message += string.Format(
                        CultureInfo.InvariantCulture,
                        "\r\nRecord aggiunti: {0}",
                        importResult.RecordsAdded.Value);
                }
            }

            MessageBox.Show(
                this,
                message,
                "Importazione DNS completata",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Used only for definite rejections, so the text can state that the zone exists and the
        /// import was refused.
        /// </summary>
        private void ShowDnsImportFailure(CloudflareApiException exception)
        {
            ShowSafeError(
                "Importazione DNS non riuscita",
                "La zona è stata creata correttamente, ma Cloudflare ha rifiutato l'importazione del file BIND.\r\n\r\n" +
                "La zona continua a esistere su Cloudflare e non verrà eliminata automaticamente.\r\n\r\n" +
                GetSafeCloudflareFailureMessage(exception));
        }

        /// <summary>
        /// The extra detail is added only for API exceptions; an unexpected exception gets the
        /// general text alone.
        /// </summary>
        private void ShowDnsImportUnknown(CloudflareApiException exception)
        {
            string message =
                "L'esito dell'importazione non può essere determinato con certezza.\r\n\r\n" +
                "La zona esiste su Cloudflare, ma la risposta dell'importazione non è stata ricevuta in modo affidabile.\r\n\r\n" +
                "Controllare i record DNS su Cloudflare prima di eseguire altre operazioni.\r\n\r\n" +
                "L'importazione non verrà ripetuta automaticamente e la zona non verrà eliminata.";

            if (exception != null)
            {
                message += "\r\n\r\n" + GetSafeAmbiguousWriteFailureMessage(exception);
            }

            MessageBox.Show(
                this,
                message,
                "Esito importazione non determinabile",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Same classification as IsAmbiguousZoneCreationFailure: Network, Timeout, InvalidResponse
        /// or an HTTP status from 500 to 599 is unclear. For example 503 counts as unclear, while
        /// 400 or 403 is a definite rejection.
        /// </summary>
        private static bool IsAmbiguousDnsImportFailure(CloudflareApiException exception)
        {
            if (exception.FailureKind == CloudflareFailureKind.Network ||
                exception.FailureKind == CloudflareFailureKind.Timeout ||
                exception.FailureKind == CloudflareFailureKind.InvalidResponse)
            {
                return true;
            }

            return exception.HttpStatusCode.HasValue &&
                   (int)exception.HttpStatusCode.Value >= 500 &&
                   (int)exception.HttpStatusCode.Value <= 599;
        }

        /// <summary>
        /// Besides showing the message, this moves the session to ZoneAlreadyExists and drops any
        /// creation context, which disables create and import until the file is closed.
        /// </summary>
        private void ShowZoneAlreadyExists(string zoneName)
        {
            createdZoneContext = null;
            importSessionState = ImportSessionState.ZoneAlreadyExists;
            ApplyConnectionState();

            MessageBox.Show(
                this,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "La zona \"{0}\" è già presente su Cloudflare.\r\n\r\n" +
                    "L'operazione non può continuare.\r\n\r\n" +
                    "Nessuna modifica è stata effettuata su Cloudflare.",
                    zoneName),
                "Zona già esistente",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// A missing status is shown as "non disponibile"; name servers are listed one per line
        /// with a "- " prefix, so two servers a and b give "- a" and "- b" on separate lines.
        /// </summary>
        private void ShowZoneCreated(CreatedZoneContext createdZone)
        {
            string status = createdZone.Status;
            if (string.IsNullOrWhiteSpace(status))
            {
                status = "non disponibile";
            }

            string message =
                string.Format(
                CultureInfo.InvariantCulture,
                "La zona \"{0}\" è stata creata su Cloudflare.\r\n\r\n" +
                "Il file BIND NON è ancora stato importato.\r\n\r\n" +
                "Stato restituito da Cloudflare: {1}\r\n\r\n" +
                "Questa fase di sviluppo termina dopo la creazione della zona.",
                createdZone.ZoneName,
                status);

            if (createdZone.AssignedNameServers.Count > 0)
            {
                message += "\r\n\r\nName server assegnati:\r\n- " + string.Join("\r\n- ", createdZone.AssignedNameServers);
            }

            MessageBox.Show(
                this,
                message,
                "Zona creata",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Handles a definite create failure. The state goes back to PreviewReady, then the name is
        /// checked once more, in case the zone exists anyway, unless the token itself was rejected.
        /// </summary>
        private async Task HandleExplicitZoneCreationFailureAsync(
            string accountId,
            string zoneName,
            CloudflareApiException creationException)
        {
            importSessionState = ImportSessionState.PreviewReady;

            // After an authentication failure a follow-up check would fail as well, so the session
            // is ended and the check is skipped.
            if (creationException.FailureKind == CloudflareFailureKind.Authentication)
            {
                InvalidateCloudflareSession();
                ShowSafeError("Creazione zona non riuscita", GetSafeCloudflareFailureMessage(creationException));
                return;
            }

            // The flag keeps create, import and close disabled while the follow-up check runs,
            // even though the state is already PreviewReady.
            zoneCreationReconciliationInProgress = true;
            ApplyConnectionState();

            bool? zoneExists = null;
            CloudflareApiException reconciliationException = null;
            try
            {
                zoneExists = await cloudflareApiClient.ZoneExistsByExactNameAsync(accountId, zoneName);
            }
            catch (CloudflareApiException exception)
            {
                reconciliationException = exception;
            }
            catch (Exception)
            {
                // An unexpected exception is recorded as an InvalidResponse failure, so the code
                // below handles one exception type only.
                reconciliationException = new CloudflareApiException(CloudflareFailureKind.InvalidResponse, null, null);
            }
            finally
            {
                // Cleared before any of the refresh calls below, so the controls come back in
                // their final state.
                zoneCreationReconciliationInProgress = false;
            }

            // If the zone is now present, the session switches to ZoneAlreadyExists, which blocks
            // a second create, whatever the create call reported.
            if (zoneExists == true)
            {
                ShowZoneAlreadyExists(zoneName);
                return;
            }

            // An authentication failure during the check also ends the session; otherwise the
            // controls are simply refreshed.
            if (reconciliationException != null &&
                reconciliationException.FailureKind == CloudflareFailureKind.Authentication)
            {
                InvalidateCloudflareSession();
            }
            else
            {
                ApplyConnectionState();
            }

            string message = GetSafeCloudflareFailureMessage(creationException) +
                             "\r\n\r\n" +
                             "La zona non è stata registrata come creata da questa applicazione.";

            // Tells the user that the follow-up check failed too, so the zone's existence is
            // unknown.
            if (reconciliationException != null)
            {
                message += "\r\n\r\nNon è stato possibile completare anche il controllo successivo su Cloudflare.";
            }

            ShowSafeError("Creazione zona non riuscita", message);
        }

        /// <summary>
        /// Handles a create call whose result is unclear. The session stays in ZoneCreationUnknown,
        /// where create and import are disabled, while one existence check runs. The message
        /// explains the three possible check results, and the request is never repeated.
        /// </summary>
        private async Task HandleAmbiguousZoneCreationAsync(
            string accountId,
            string zoneName,
            CloudflareApiException creationException)
        {
            // ZoneCreationUnknown is set before the await, so the status label reads "verifica in
            // corso" while the flag is true.
            importSessionState = ImportSessionState.ZoneCreationUnknown;
            zoneCreationReconciliationInProgress = true;
            ApplyConnectionState();

            bool? zoneExists = null;
            CloudflareApiException reconciliationException = null;
            try
            {
                zoneExists = await cloudflareApiClient.ZoneExistsByExactNameAsync(accountId, zoneName);
            }
            catch (CloudflareApiException exception)
            {
                reconciliationException = exception;
            }
            catch (Exception)
            {
                reconciliationException = new CloudflareApiException(CloudflareFailureKind.InvalidResponse, null, null);
            }
            finally
            {
                zoneCreationReconciliationInProgress = false;
            }

            // The state is not changed here: even when the zone is found, this code cannot tell
            // who created it, so the session stays unknown and can only be closed.
            if (reconciliationException != null &&
                reconciliationException.FailureKind == CloudflareFailureKind.Authentication)
            {
                InvalidateCloudflareSession();
            }
            else
            {
                ApplyConnectionState();
            }

            string message = "La richiesta di creazione non ha restituito un esito definitivo.\r\n\r\n";

            // A tri-state result: true means the zone is present but its origin is unknown, false
            // means it was not found yet, and null means the check failed.
            if (zoneExists == true)
            {
                message +=
                    "Una zona con questo nome risulta ora presente su Cloudflare, ma l'applicazione non può stabilire se sia stata creata da questa richiesta o da un altro attore.\r\n\r\n";
            }
            else if (zoneExists == false)
            {
                message += "Il controllo immediato non ha trovato la zona, ma questo non prova che la richiesta non sia stata elaborata.\r\n\r\n";
            }
            else
            {
                message += "Non è stato possibile completare il controllo successivo su Cloudflare.\r\n\r\n";
            }

            message += "Il POST non verrà ripetuto automaticamente. Verificare l'account Cloudflare prima di chiudere la sessione.\r\n\r\n" +
                       "Il file BIND NON è stato importato.";

            if (creationException != null)
            {
                message += "\r\n\r\n" + GetSafeAmbiguousWriteFailureMessage(creationException);
            }

            MessageBox.Show(
                this,
                message,
                "Esito creazione non determinabile",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The result decides whether createZoneButton_Click runs a follow-up check and keeps the
        /// outcome open (unclear) or treats the failure as a definite refusal.
        /// </summary>
        private static bool IsAmbiguousZoneCreationFailure(CloudflareApiException exception)
        {
            if (exception.FailureKind == CloudflareFailureKind.Network ||
                exception.FailureKind == CloudflareFailureKind.Timeout ||
                exception.FailureKind == CloudflareFailureKind.InvalidResponse)
            {
                return true;
            }

            return exception.HttpStatusCode.HasValue &&
                   (int)exception.HttpStatusCode.Value >= 500 &&
                   (int)exception.HttpStatusCode.Value <= 599;
        }

        /// <summary>
        /// Explains why a write's result is unclear, without showing raw error details.
        /// </summary>
        private static string GetSafeAmbiguousWriteFailureMessage(CloudflareApiException exception)
        {
            switch (exception.FailureKind)
            {
                case CloudflareFailureKind.Network:
                    return "La connessione di rete si è interrotta prima di ricevere un esito definitivo.";

                case CloudflareFailureKind.Timeout:
                    return "La richiesta è scaduta prima di ricevere un esito definitivo.";

                // Covers InvalidResponse and also HTTP 5xx failures with any other failure kind.
                default:
                    return "La risposta ricevuta non consente di identificare con certezza una zona creata da questa operazione.";
            }
        }

        /// <summary>
        /// With a null exception, as after a non-API failure, only the general explanation is
        /// shown.
        /// </summary>
        private void ShowZoneAvailabilityFailure(CloudflareApiException exception)
        {
            string message =
                "Non è stato possibile verificare se la zona è già presente su Cloudflare.\r\n\r\n" +
                "L'operazione non può continuare finché il controllo non viene completato con successo.";

            if (exception != null)
            {
                message += "\r\n\r\n" + GetSafeCloudflareFailureMessage(exception);
            }

            MessageBox.Show(
                this,
                message,
                "Impossibile verificare la zona",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// Clears the session and returns to NoFile, then refreshes the controls so that the file
        /// picker and the account combo are available again.
        /// </summary>
        private void ResetImportSession()
        {
            ClearImportSessionPresentation();
            importSessionState = ImportSessionState.NoFile;
            ApplyConnectionState();
        }

        /// <summary>
        /// Wipes every session field and the import tab's display, and zeroes the stored hash. It
        /// does not change importSessionState; every caller sets that itself.
        /// </summary>
        private void ClearImportSessionPresentation()
        {
            activeBindFilePath = null;
            activeBindZoneName = null;
            activeImportDestinationAccountId = null;
            activeBindFileLength = 0;
            activeBindFileLastWriteUtc = default(DateTime);
            // Zeroes the hash bytes before dropping the reference.
            if (previewFileSha256 != null)
            {
                Array.Clear(previewFileSha256, 0, previewFileSha256.Length);
                previewFileSha256 = null;
            }
            activeBindPreviewRecordCount = 0;
            createdZoneContext = null;
            dnsImportResult = null;
            // Resetting the dialog's file name means the next browse does not start with the old
            // file chosen.
            openBindFileDialog.FileName = string.Empty;
            bindFilePathTextBox.Clear();
            detectedZoneLabel.Text = "-";
            bindPreviewDataGridView.Rows.Clear();
        }

        /// <summary>
        /// Enables the import tab buttons for the current session state and writes the status line.
        /// Outcome states return early with their own text before the connection and account
        /// checks, so that text stays visible even after the session drops.
        /// </summary>
        private void ApplyImportSessionState()
        {
            bool connected = connectionState == ConnectionState.Connected;
            bool accountSelected = selectedDestinationAccount != null;
            // True only when an account is selected and it is the one the preview was taken
            // against, compared case-insensitively.
            bool activeDestinationSelected = accountSelected &&
                                             !string.IsNullOrWhiteSpace(activeImportDestinationAccountId) &&
                                             string.Equals(selectedDestinationAccount.Id, activeImportDestinationAccountId, StringComparison.OrdinalIgnoreCase);
            bool canEvaluateCreationAction = importSessionState == ImportSessionState.PreviewReady;
            bool hasSessionPresentation = importSessionState == ImportSessionState.PreviewReady ||
                                          importSessionState == ImportSessionState.ZoneAlreadyExists ||
                                          importSessionState == ImportSessionState.ZoneCreated ||
                                          importSessionState == ImportSessionState.ZoneCreationUnknown ||
                                          importSessionState == ImportSessionState.ImportSucceeded ||
                                          importSessionState == ImportSessionState.ImportFailed ||
                                          importSessionState == ImportSessionState.ImportUnknown;
            // The same two states in which browseBindFileButton_Click accepts a new file.
            bool inactive = importSessionState == ImportSessionState.NoFile ||
                            importSessionState == ImportSessionState.PreviewFailed;
            bool operationInProgress = IsZoneOperationInProgress() ||
                                       zoneRequestInProgress ||
                                       dnsRequestInProgress;

            browseBindFileButton.Enabled = connected && accountSelected && inactive;
            // Closing is blocked only during the follow-up check, so the session cannot be cleared
            // while that check's result is still pending.
            closeFileButton.Enabled = hasSessionPresentation && !zoneCreationReconciliationInProgress;
            createZoneButton.Enabled = connected && activeDestinationSelected && canEvaluateCreationAction && !operationInProgress;
            importBindButton.Text = importSessionState == ImportSessionState.ImportFailed
                ? "Riprova importazione"
                : "Importa record BIND";
            // Offered only from ZoneCreated or ImportFailed, with a creation context that has a
            // zone id, on the locked account, and with nothing else running.
            importBindButton.Enabled = connected && activeDestinationSelected && createdZoneContext != null &&
                                       !string.IsNullOrWhiteSpace(createdZoneContext.ZoneId) &&
                                       (importSessionState == ImportSessionState.ZoneCreated ||
                                        importSessionState == ImportSessionState.ImportFailed) &&
                                       !operationInProgress;
            // Enabled only after a failed or unclear import, when the created zone's name is known
            // and the user may want to inspect it.
            viewCreatedZoneButton.Enabled = createdZoneContext != null &&
                                            (importSessionState == ImportSessionState.ImportFailed ||
                                             importSessionState == ImportSessionState.ImportUnknown);

            // From here each outcome state writes its own status text and returns, before the
            // connection and account checks below.
            if (importSessionState == ImportSessionState.ZoneCreated)
            {
                previewStatusLabel.Text = "Stato anteprima: zona creata su Cloudflare - import BIND non ancora eseguito.";
                return;
            }

            if (importSessionState == ImportSessionState.ZoneCreationUnknown)
            {
                previewStatusLabel.Text = zoneCreationReconciliationInProgress
                    ? "Stato anteprima: esito della creazione non determinabile - verifica Cloudflare in corso..."
                    : "Stato anteprima: esito della creazione non determinabile - verificare Cloudflare.";
                return;
            }

            if (importSessionState == ImportSessionState.ZoneAlreadyExists)
            {
                previewStatusLabel.Text = "Stato anteprima: zona già presente su Cloudflare - creazione bloccata.";
                return;
            }

            if (importSessionState == ImportSessionState.ImportSucceeded)
            {
                previewStatusLabel.Text = "Stato importazione: record BIND importati da Cloudflare.";
                return;
            }

            if (importSessionState == ImportSessionState.ImportFailed)
            {
                previewStatusLabel.Text = "Stato importazione: import BIND non riuscito - la zona Cloudflare rimane esistente.";
                return;
            }

            if (importSessionState == ImportSessionState.ImportUnknown)
            {
                previewStatusLabel.Text = "Stato importazione: esito non determinabile - verificare i record su Cloudflare.";
                return;
            }

            // States without an outcome show connection problems first, then a missing account,
            // before the per-state text.
            if (!connected)
            {
                previewStatusLabel.Text = "Stato anteprima: connettersi a Cloudflare prima di selezionare un file.";
                return;
            }

            if (!accountSelected)
            {
                // When a locked session lost its account (for example after reconnecting with a
                // token that cannot reach it), the user is told to close the file first.
                previewStatusLabel.Text = IsImportSessionAccountLocked()
                    ? "Stato anteprima: chiudere il file corrente prima di selezionare nuovamente l'account di destinazione."
                    : "Stato anteprima: selezionare l'account di destinazione.";
                return;
            }

            switch (importSessionState)
            {
                case ImportSessionState.NoFile:
                    previewStatusLabel.Text = "Stato anteprima: nessun file selezionato";
                    break;
                case ImportSessionState.PreviewFailed:
                    previewStatusLabel.Text = "Stato anteprima: anteprima non disponibile - selezionare nuovamente il file";
                    break;
                case ImportSessionState.PreviewReady:
                    previewStatusLabel.Text = string.Format(
                        CultureInfo.InvariantCulture,
                        "Stato anteprima: generata correttamente - {0} record; verificare i dati prima di procedere.",
                        activeBindPreviewRecordCount);
                    break;
                case ImportSessionState.CheckingZoneAvailability:
                    previewStatusLabel.Text = "Stato anteprima: verifica presenza zona su Cloudflare...";
                    break;
                case ImportSessionState.CreatingZone:
                    previewStatusLabel.Text = "Stato anteprima: creazione zona su Cloudflare in corso...";
                    break;
                case ImportSessionState.ImportingBind:
                    previewStatusLabel.Text = "Stato importazione: invio del file BIND originale a Cloudflare...";
                    break;
                case ImportSessionState.ZoneAlreadyExists:
                case ImportSessionState.ZoneCreated:
                case ImportSessionState.ZoneCreationUnknown:
                case ImportSessionState.ImportSucceeded:
                case ImportSessionState.ImportFailed:
                case ImportSessionState.ImportUnknown:
                    // Outcome states already wrote their status above.
                    break;
            }
        }

        /// <summary>
        /// The single refresh point: sets the token and connect controls and the status text, then
        /// updates the account, import and zone panels. Every state change in this form ends with a
        /// call here.
        /// </summary>
        private void ApplyConnectionState()
        {
            bool connecting = connectionState == ConnectionState.Connecting;
            bool operationInProgress = zoneRequestInProgress || dnsRequestInProgress || IsZoneOperationInProgress();
            // The token controls are locked only while a session holds an account that is still
            // selected; if that account is gone, the user can reconnect with another token.
            bool lockActiveSession = IsImportSessionAccountLocked() && selectedDestinationAccount != null;

            connectButton.Enabled = !connecting && !operationInProgress && !lockActiveSession;
            apiTokenTextBox.Enabled = !connecting && !operationInProgress && !lockActiveSession;

            switch (connectionState)
            {
                case ConnectionState.Disconnected:
                    connectionStatusLabel.Text = "Non connesso";
                    break;
                case ConnectionState.Connecting:
                    connectionStatusLabel.Text = "Connessione in corso";
                    break;
                case ConnectionState.Connected:
                    connectionStatusLabel.Text = "Connesso";
                    break;
                case ConnectionState.ConnectionFailed:
                    connectionStatusLabel.Text = "Errore connessione";
                    break;
            }

            // The zone browser is refreshed last, because it may clear zone results once the other
            // panels have settled.
            ApplyDestinationAccountState();
            ApplyImportSessionState();
            ApplyZoneBrowserState();
        }

        /// <summary>
        /// Enables the account combo box only when connected, with more than one account, with
        /// nothing running and with no import session holding an account.
        /// </summary>
        private void ApplyDestinationAccountState()
        {
            bool connected = connectionState == ConnectionState.Connected;
            bool operationInProgress = zoneRequestInProgress || dnsRequestInProgress || IsZoneOperationInProgress();
            bool lockActiveSession = IsImportSessionAccountLocked();

            // With a single account, the combo box stays disabled because
            // PopulateDestinationAccounts has already selected it.
            destinationAccountComboBox.Enabled = connected &&
                                                 accessibleAccounts.Count > 1 &&
                                                 !operationInProgress &&
                                                 !lockActiveSession;
        }

        /// <summary>
        /// True in every listed state, that is, everything except NoFile and PreviewFailed; from a
        /// successful preview until the session is closed, the account is fixed.
        /// </summary>
        private bool IsImportSessionAccountLocked()
        {
            return importSessionState == ImportSessionState.PreviewReady ||
                   importSessionState == ImportSessionState.CheckingZoneAvailability ||
                   importSessionState == ImportSessionState.ZoneAlreadyExists ||
                   importSessionState == ImportSessionState.CreatingZone ||
                   importSessionState == ImportSessionState.ZoneCreated ||
                   importSessionState == ImportSessionState.ZoneCreationUnknown ||
                   importSessionState == ImportSessionState.ImportingBind ||
                   importSessionState == ImportSessionState.ImportSucceeded ||
                   importSessionState == ImportSessionState.ImportFailed ||
                   importSessionState == ImportSessionState.ImportUnknown;
        }

        /// <summary>
        /// True during the three states that await a Cloudflare call, and during the follow-up
        /// existence check after a failed create.
        /// </summary>
        private bool IsZoneOperationInProgress()
        {
            return importSessionState == ImportSessionState.CheckingZoneAvailability ||
                   importSessionState == ImportSessionState.CreatingZone ||
                   importSessionState == ImportSessionState.ImportingBind ||
                   zoneCreationReconciliationInProgress;
        }

        /// <summary>
        /// Turns a failure kind into fixed user-facing text, without showing the raw error. When
        /// Cloudflare returned an error code, it is appended; for example, a code of 42 adds "
        /// Codice errore Cloudflare: 42.".
        /// </summary>
        private static string GetSafeCloudflareFailureMessage(CloudflareApiException exception)
        {
            string message;

            switch (exception.FailureKind)
            {
                case CloudflareFailureKind.Authentication:
                    message = "Autenticazione Cloudflare non riuscita. Verificare che il token sia valido, attivo e disponga dei permessi necessari.";
                    break;
                case CloudflareFailureKind.Api:
                    message = "Cloudflare ha rifiutato la richiesta. Verificare i permessi del token e riprovare.";
                    break;
                case CloudflareFailureKind.Network:
                    message = "Impossibile raggiungere Cloudflare. Verificare la connessione di rete e riprovare.";
                    break;
                case CloudflareFailureKind.Timeout:
                    message = "La richiesta a Cloudflare è scaduta. Riprovare tra qualche istante.";
                    break;
                default:
                    message = "Cloudflare ha restituito una risposta non valida o inattesa. Riprovare.";
                    break;
            }

            // The code is formatted invariantly, so the number has no group separators.
            if (exception.ApiErrorCode.HasValue)
            {
                message += string.Format(CultureInfo.InvariantCulture, " Codice errore Cloudflare: {0}.", exception.ApiErrorCode.Value);
            }

            return message;
        }

        /// <summary>
        /// Shows a modal error box owned by this form, so it stays in front of the window that
        /// triggered it.
        /// </summary>
        private void ShowSafeError(string title, string message)
        {
            MessageBox.Show(
                this,
                message,
                title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
