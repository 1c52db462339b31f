namespace CloudflareZoneImporter
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label apiTokenLabel;
        private System.Windows.Forms.TextBox apiTokenTextBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Label connectionStatusLabel;
        private System.Windows.Forms.Label destinationAccountLabel;
        private System.Windows.Forms.ComboBox destinationAccountComboBox;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage zonesTabPage;
        private System.Windows.Forms.TabPage importTabPage;
        private System.Windows.Forms.Button refreshZonesButton;
        private System.Windows.Forms.Label zoneFilterLabel;
        private System.Windows.Forms.TextBox zoneFilterTextBox;
        private System.Windows.Forms.Button searchZonesButton;
        private System.Windows.Forms.Button clearZoneFilterButton;
        private System.Windows.Forms.Button previousZonesPageButton;
        private System.Windows.Forms.Button nextZonesPageButton;
        private System.Windows.Forms.Label zonesPageLabel;
        private System.Windows.Forms.Label zonesCountLabel;
        private System.Windows.Forms.DataGridView zonesDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn zoneDomainColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn zoneStatusColumn;
        private System.Windows.Forms.Button viewRecordsButton;
        private System.Windows.Forms.DataGridView dnsRecordsDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordContentColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordTtlColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn recordProxiedColumn;
        private System.Windows.Forms.Label dnsRecordsStatusLabel;
        private System.Windows.Forms.TextBox bindFilePathTextBox;
        private System.Windows.Forms.Button browseBindFileButton;
        private System.Windows.Forms.Button closeFileButton;
        private System.Windows.Forms.Label detectedZoneTitleLabel;
        private System.Windows.Forms.Label detectedZoneLabel;
        private System.Windows.Forms.Label previewStatusLabel;
        private System.Windows.Forms.Label previewNoticeLabel;
        private System.Windows.Forms.DataGridView bindPreviewDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn bindRecordTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn bindRecordNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn bindRecordContentColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn bindRecordTtlColumn;
        private System.Windows.Forms.Button viewCreatedZoneButton;
        private System.Windows.Forms.Button importBindButton;
        private System.Windows.Forms.Button createZoneButton;
        private System.Windows.Forms.OpenFileDialog openBindFileDialog;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.apiTokenLabel = new System.Windows.Forms.Label();
            this.apiTokenTextBox = new System.Windows.Forms.TextBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.connectionStatusLabel = new System.Windows.Forms.Label();
            this.destinationAccountLabel = new System.Windows.Forms.Label();
            this.destinationAccountComboBox = new System.Windows.Forms.ComboBox();
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.zonesTabPage = new System.Windows.Forms.TabPage();
            this.dnsRecordsDataGridView = new System.Windows.Forms.DataGridView();
            this.recordTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.recordNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.recordContentColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.recordTtlColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.recordProxiedColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.viewRecordsButton = new System.Windows.Forms.Button();
            this.zonesDataGridView = new System.Windows.Forms.DataGridView();
            this.zoneDomainColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.zoneStatusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.refreshZonesButton = new System.Windows.Forms.Button();
            this.zoneFilterLabel = new System.Windows.Forms.Label();
            this.zoneFilterTextBox = new System.Windows.Forms.TextBox();
            this.searchZonesButton = new System.Windows.Forms.Button();
            this.clearZoneFilterButton = new System.Windows.Forms.Button();
            this.previousZonesPageButton = new System.Windows.Forms.Button();
            this.nextZonesPageButton = new System.Windows.Forms.Button();
            this.zonesPageLabel = new System.Windows.Forms.Label();
            this.zonesCountLabel = new System.Windows.Forms.Label();
            this.dnsRecordsStatusLabel = new System.Windows.Forms.Label();
            this.importTabPage = new System.Windows.Forms.TabPage();
            this.viewCreatedZoneButton = new System.Windows.Forms.Button();
            this.importBindButton = new System.Windows.Forms.Button();
            this.createZoneButton = new System.Windows.Forms.Button();
            this.bindPreviewDataGridView = new System.Windows.Forms.DataGridView();
            this.bindRecordTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bindRecordNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bindRecordContentColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bindRecordTtlColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.previewStatusLabel = new System.Windows.Forms.Label();
            this.previewNoticeLabel = new System.Windows.Forms.Label();
            this.detectedZoneLabel = new System.Windows.Forms.Label();
            this.detectedZoneTitleLabel = new System.Windows.Forms.Label();
            this.browseBindFileButton = new System.Windows.Forms.Button();
            this.closeFileButton = new System.Windows.Forms.Button();
            this.bindFilePathTextBox = new System.Windows.Forms.TextBox();
            this.openBindFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.mainTabControl.SuspendLayout();
            this.zonesTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dnsRecordsDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.zonesDataGridView)).BeginInit();
            this.importTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindPreviewDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // apiTokenLabel
            // 
            this.apiTokenLabel.AutoSize = true;
            this.apiTokenLabel.Location = new System.Drawing.Point(12, 15);
            this.apiTokenLabel.Name = "apiTokenLabel";
            this.apiTokenLabel.Size = new System.Drawing.Size(124, 15);
            this.apiTokenLabel.TabIndex = 0;
            this.apiTokenLabel.Text = "Token API Cloudflare:";
            // 
            // apiTokenTextBox
            // 
            this.apiTokenTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.apiTokenTextBox.Location = new System.Drawing.Point(142, 12);
            this.apiTokenTextBox.Name = "apiTokenTextBox";
            this.apiTokenTextBox.PasswordChar = '●';
            this.apiTokenTextBox.Size = new System.Drawing.Size(475, 23);
            this.apiTokenTextBox.TabIndex = 1;
            // 
            // connectButton
            // 
            this.connectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.connectButton.Location = new System.Drawing.Point(623, 11);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(82, 25);
            this.connectButton.TabIndex = 2;
            this.connectButton.Text = "Connetti";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // connectionStatusLabel
            // 
            this.connectionStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.connectionStatusLabel.AutoSize = true;
            this.connectionStatusLabel.Location = new System.Drawing.Point(711, 15);
            this.connectionStatusLabel.Name = "connectionStatusLabel";
            this.connectionStatusLabel.Size = new System.Drawing.Size(86, 15);
            this.connectionStatusLabel.TabIndex = 4;
            this.connectionStatusLabel.Text = "Non connesso";
            // 
            // destinationAccountLabel
            // 
            this.destinationAccountLabel.AutoSize = true;
            this.destinationAccountLabel.Location = new System.Drawing.Point(12, 48);
            this.destinationAccountLabel.Name = "destinationAccountLabel";
            this.destinationAccountLabel.Size = new System.Drawing.Size(128, 15);
            this.destinationAccountLabel.TabIndex = 3;
            this.destinationAccountLabel.Text = "Account di destinazione:";
            // 
            // destinationAccountComboBox
            // 
            this.destinationAccountComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.destinationAccountComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.destinationAccountComboBox.Enabled = false;
            this.destinationAccountComboBox.FormattingEnabled = true;
            this.destinationAccountComboBox.Location = new System.Drawing.Point(142, 44);
            this.destinationAccountComboBox.Name = "destinationAccountComboBox";
            this.destinationAccountComboBox.Size = new System.Drawing.Size(655, 23);
            this.destinationAccountComboBox.TabIndex = 4;
            this.destinationAccountComboBox.SelectedIndexChanged += new System.EventHandler(this.destinationAccountComboBox_SelectedIndexChanged);
            // 
            // mainTabControl
            // 
            this.mainTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainTabControl.Controls.Add(this.zonesTabPage);
            this.mainTabControl.Controls.Add(this.importTabPage);
            this.mainTabControl.Location = new System.Drawing.Point(12, 78);
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.SelectedIndex = 0;
            this.mainTabControl.Size = new System.Drawing.Size(818, 500);
            this.mainTabControl.TabIndex = 6;
            // 
            // zonesTabPage
            // 
            this.zonesTabPage.Controls.Add(this.dnsRecordsDataGridView);
            this.zonesTabPage.Controls.Add(this.dnsRecordsStatusLabel);
            this.zonesTabPage.Controls.Add(this.viewRecordsButton);
            this.zonesTabPage.Controls.Add(this.zonesCountLabel);
            this.zonesTabPage.Controls.Add(this.zonesPageLabel);
            this.zonesTabPage.Controls.Add(this.nextZonesPageButton);
            this.zonesTabPage.Controls.Add(this.previousZonesPageButton);
            this.zonesTabPage.Controls.Add(this.zonesDataGridView);
            this.zonesTabPage.Controls.Add(this.clearZoneFilterButton);
            this.zonesTabPage.Controls.Add(this.searchZonesButton);
            this.zonesTabPage.Controls.Add(this.zoneFilterTextBox);
            this.zonesTabPage.Controls.Add(this.zoneFilterLabel);
            this.zonesTabPage.Controls.Add(this.refreshZonesButton);
            this.zonesTabPage.Location = new System.Drawing.Point(4, 24);
            this.zonesTabPage.Name = "zonesTabPage";
            this.zonesTabPage.Padding = new System.Windows.Forms.Padding(10);
            this.zonesTabPage.Size = new System.Drawing.Size(810, 472);
            this.zonesTabPage.TabIndex = 0;
            this.zonesTabPage.Text = "Zone Cloudflare";
            this.zonesTabPage.UseVisualStyleBackColor = true;
            // 
            // dnsRecordsDataGridView
            // 
            this.dnsRecordsDataGridView.AllowUserToAddRows = false;
            this.dnsRecordsDataGridView.AllowUserToDeleteRows = false;
            this.dnsRecordsDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dnsRecordsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dnsRecordsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dnsRecordsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.recordTypeColumn,
            this.recordNameColumn,
            this.recordContentColumn,
            this.recordTtlColumn,
            this.recordProxiedColumn});
            this.dnsRecordsDataGridView.Location = new System.Drawing.Point(13, 244);
            this.dnsRecordsDataGridView.MultiSelect = false;
            this.dnsRecordsDataGridView.Name = "dnsRecordsDataGridView";
            this.dnsRecordsDataGridView.ReadOnly = true;
            this.dnsRecordsDataGridView.RowHeadersVisible = false;
            this.dnsRecordsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dnsRecordsDataGridView.Size = new System.Drawing.Size(784, 215);
            this.dnsRecordsDataGridView.TabIndex = 3;
            // 
            // recordTypeColumn
            // 
            this.recordTypeColumn.HeaderText = "Tipo";
            this.recordTypeColumn.Name = "recordTypeColumn";
            this.recordTypeColumn.ReadOnly = true;
            // 
            // recordNameColumn
            // 
            this.recordNameColumn.HeaderText = "Nome";
            this.recordNameColumn.Name = "recordNameColumn";
            this.recordNameColumn.ReadOnly = true;
            // 
            // recordContentColumn
            // 
            this.recordContentColumn.HeaderText = "Contenuto";
            this.recordContentColumn.Name = "recordContentColumn";
            this.recordContentColumn.ReadOnly = true;
            // 
            // recordTtlColumn
            // 
            this.recordTtlColumn.HeaderText = "TTL";
            this.recordTtlColumn.Name = "recordTtlColumn";
            this.recordTtlColumn.ReadOnly = true;
            // 
            // recordProxiedColumn
            // 
            this.recordProxiedColumn.HeaderText = "Proxied";
            this.recordProxiedColumn.Name = "recordProxiedColumn";
            this.recordProxiedColumn.ReadOnly = true;
            // 
            // viewRecordsButton
            // 
            this.viewRecordsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.viewRecordsButton.Enabled = false;
            this.viewRecordsButton.Location = new System.Drawing.Point(13, 199);
            this.viewRecordsButton.Name = "viewRecordsButton";
            this.viewRecordsButton.Size = new System.Drawing.Size(150, 26);
            this.viewRecordsButton.TabIndex = 2;
            this.viewRecordsButton.Text = "Visualizza record";
            this.viewRecordsButton.UseVisualStyleBackColor = true;
            this.viewRecordsButton.Click += new System.EventHandler(this.viewRecordsButton_Click);
            // 
            // zonesDataGridView
            // 
            this.zonesDataGridView.AllowUserToAddRows = false;
            this.zonesDataGridView.AllowUserToDeleteRows = false;
            this.zonesDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.zonesDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.zonesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.zonesDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.zoneDomainColumn,
            this.zoneStatusColumn});
            this.zonesDataGridView.Enabled = false;
            this.zonesDataGridView.Location = new System.Drawing.Point(13, 45);
            this.zonesDataGridView.MultiSelect = false;
            this.zonesDataGridView.Name = "zonesDataGridView";
            this.zonesDataGridView.ReadOnly = true;
            this.zonesDataGridView.RowHeadersVisible = false;
            this.zonesDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.zonesDataGridView.Size = new System.Drawing.Size(784, 115);
            this.zonesDataGridView.TabIndex = 1;
            this.zonesDataGridView.SelectionChanged += new System.EventHandler(this.zonesDataGridView_SelectionChanged);
            // 
            // zoneDomainColumn
            // 
            this.zoneDomainColumn.HeaderText = "Dominio";
            this.zoneDomainColumn.Name = "zoneDomainColumn";
            this.zoneDomainColumn.ReadOnly = true;
            // 
            // zoneStatusColumn
            // 
            this.zoneStatusColumn.HeaderText = "Stato";
            this.zoneStatusColumn.Name = "zoneStatusColumn";
            this.zoneStatusColumn.ReadOnly = true;
            // 
            // refreshZonesButton
            // 
            this.refreshZonesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshZonesButton.Enabled = false;
            this.refreshZonesButton.Location = new System.Drawing.Point(707, 13);
            this.refreshZonesButton.Name = "refreshZonesButton";
            this.refreshZonesButton.Size = new System.Drawing.Size(90, 26);
            this.refreshZonesButton.TabIndex = 0;
            this.refreshZonesButton.Text = "Aggiorna";
            this.refreshZonesButton.UseVisualStyleBackColor = true;
            this.refreshZonesButton.Click += new System.EventHandler(this.refreshZonesButton_Click);
            // 
            // zoneFilterLabel
            // 
            this.zoneFilterLabel.AutoSize = true;
            this.zoneFilterLabel.Location = new System.Drawing.Point(13, 17);
            this.zoneFilterLabel.Name = "zoneFilterLabel";
            this.zoneFilterLabel.Size = new System.Drawing.Size(80, 15);
            this.zoneFilterLabel.TabIndex = 4;
            this.zoneFilterLabel.Text = "Filtro dominio:";
            // 
            // zoneFilterTextBox
            // 
            this.zoneFilterTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.zoneFilterTextBox.Enabled = false;
            this.zoneFilterTextBox.Location = new System.Drawing.Point(99, 14);
            this.zoneFilterTextBox.Name = "zoneFilterTextBox";
            this.zoneFilterTextBox.Size = new System.Drawing.Size(230, 23);
            this.zoneFilterTextBox.TabIndex = 5;
            this.zoneFilterTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.zoneFilterTextBox_KeyDown);
            // 
            // searchZonesButton
            // 
            this.searchZonesButton.Enabled = false;
            this.searchZonesButton.Location = new System.Drawing.Point(335, 13);
            this.searchZonesButton.Name = "searchZonesButton";
            this.searchZonesButton.Size = new System.Drawing.Size(70, 26);
            this.searchZonesButton.TabIndex = 6;
            this.searchZonesButton.Text = "Cerca";
            this.searchZonesButton.UseVisualStyleBackColor = true;
            this.searchZonesButton.Click += new System.EventHandler(this.searchZonesButton_Click);
            // 
            // clearZoneFilterButton
            // 
            this.clearZoneFilterButton.Enabled = false;
            this.clearZoneFilterButton.Location = new System.Drawing.Point(411, 13);
            this.clearZoneFilterButton.Name = "clearZoneFilterButton";
            this.clearZoneFilterButton.Size = new System.Drawing.Size(70, 26);
            this.clearZoneFilterButton.TabIndex = 7;
            this.clearZoneFilterButton.Text = "Azzera";
            this.clearZoneFilterButton.UseVisualStyleBackColor = true;
            this.clearZoneFilterButton.Click += new System.EventHandler(this.clearZoneFilterButton_Click);
            // 
            // previousZonesPageButton
            // 
            this.previousZonesPageButton.Enabled = false;
            this.previousZonesPageButton.Location = new System.Drawing.Point(13, 166);
            this.previousZonesPageButton.Name = "previousZonesPageButton";
            this.previousZonesPageButton.Size = new System.Drawing.Size(105, 26);
            this.previousZonesPageButton.TabIndex = 8;
            this.previousZonesPageButton.Text = "< Precedente";
            this.previousZonesPageButton.UseVisualStyleBackColor = true;
            this.previousZonesPageButton.Click += new System.EventHandler(this.previousZonesPageButton_Click);
            // 
            // nextZonesPageButton
            // 
            this.nextZonesPageButton.Enabled = false;
            this.nextZonesPageButton.Location = new System.Drawing.Point(225, 166);
            this.nextZonesPageButton.Name = "nextZonesPageButton";
            this.nextZonesPageButton.Size = new System.Drawing.Size(100, 26);
            this.nextZonesPageButton.TabIndex = 9;
            this.nextZonesPageButton.Text = "Successiva >";
            this.nextZonesPageButton.UseVisualStyleBackColor = true;
            this.nextZonesPageButton.Click += new System.EventHandler(this.nextZonesPageButton_Click);
            // 
            // zonesPageLabel
            // 
            this.zonesPageLabel.AutoSize = true;
            this.zonesPageLabel.Location = new System.Drawing.Point(124, 171);
            this.zonesPageLabel.Name = "zonesPageLabel";
            this.zonesPageLabel.Size = new System.Drawing.Size(54, 15);
            this.zonesPageLabel.TabIndex = 10;
            this.zonesPageLabel.Text = "Pagina -";
            // 
            // zonesCountLabel
            // 
            this.zonesCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.zonesCountLabel.AutoSize = true;
            this.zonesCountLabel.Location = new System.Drawing.Point(628, 171);
            this.zonesCountLabel.Name = "zonesCountLabel";
            this.zonesCountLabel.Size = new System.Drawing.Size(145, 15);
            this.zonesCountLabel.TabIndex = 11;
            this.zonesCountLabel.Text = "Nessuna zona caricata";
            // 
            // dnsRecordsStatusLabel
            // 
            this.dnsRecordsStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dnsRecordsStatusLabel.Location = new System.Drawing.Point(170, 198);
            this.dnsRecordsStatusLabel.Name = "dnsRecordsStatusLabel";
            this.dnsRecordsStatusLabel.Size = new System.Drawing.Size(627, 40);
            this.dnsRecordsStatusLabel.TabIndex = 12;
            this.dnsRecordsStatusLabel.Text = "Connettersi a Cloudflare per visualizzare i record DNS.";
            // 
            // importTabPage
            // 
            this.importTabPage.Controls.Add(this.viewCreatedZoneButton);
            this.importTabPage.Controls.Add(this.importBindButton);
            this.importTabPage.Controls.Add(this.createZoneButton);
            this.importTabPage.Controls.Add(this.bindPreviewDataGridView);
            this.importTabPage.Controls.Add(this.previewNoticeLabel);
            this.importTabPage.Controls.Add(this.previewStatusLabel);
            this.importTabPage.Controls.Add(this.detectedZoneLabel);
            this.importTabPage.Controls.Add(this.detectedZoneTitleLabel);
            this.importTabPage.Controls.Add(this.closeFileButton);
            this.importTabPage.Controls.Add(this.browseBindFileButton);
            this.importTabPage.Controls.Add(this.bindFilePathTextBox);
            this.importTabPage.Location = new System.Drawing.Point(4, 24);
            this.importTabPage.Name = "importTabPage";
            this.importTabPage.Padding = new System.Windows.Forms.Padding(10);
            this.importTabPage.Size = new System.Drawing.Size(810, 472);
            this.importTabPage.TabIndex = 1;
            this.importTabPage.Text = "Importa nuova zona";
            this.importTabPage.UseVisualStyleBackColor = true;
            // 
            // viewCreatedZoneButton
            // 
            this.viewCreatedZoneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.viewCreatedZoneButton.Enabled = false;
            this.viewCreatedZoneButton.Location = new System.Drawing.Point(300, 433);
            this.viewCreatedZoneButton.Name = "viewCreatedZoneButton";
            this.viewCreatedZoneButton.Size = new System.Drawing.Size(120, 26);
            this.viewCreatedZoneButton.TabIndex = 7;
            this.viewCreatedZoneButton.Text = "Visualizza zona";
            this.viewCreatedZoneButton.UseVisualStyleBackColor = true;
            this.viewCreatedZoneButton.Click += new System.EventHandler(this.viewCreatedZoneButton_Click);
            // 
            // importBindButton
            // 
            this.importBindButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.importBindButton.Enabled = false;
            this.importBindButton.Location = new System.Drawing.Point(426, 433);
            this.importBindButton.Name = "importBindButton";
            this.importBindButton.Size = new System.Drawing.Size(160, 26);
            this.importBindButton.TabIndex = 8;
            this.importBindButton.Text = "Importa record BIND";
            this.importBindButton.UseVisualStyleBackColor = true;
            this.importBindButton.Click += new System.EventHandler(this.importBindButton_Click);
            // 
            // createZoneButton
            // 
            this.createZoneButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.createZoneButton.Enabled = false;
            this.createZoneButton.Location = new System.Drawing.Point(592, 433);
            this.createZoneButton.Name = "createZoneButton";
            this.createZoneButton.Size = new System.Drawing.Size(205, 26);
            this.createZoneButton.TabIndex = 9;
            this.createZoneButton.Text = "Crea zona su Cloudflare";
            this.createZoneButton.UseVisualStyleBackColor = true;
            this.createZoneButton.Click += new System.EventHandler(this.createZoneButton_Click);
            // 
            // bindPreviewDataGridView
            // 
            this.bindPreviewDataGridView.AllowUserToAddRows = false;
            this.bindPreviewDataGridView.AllowUserToDeleteRows = false;
            this.bindPreviewDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bindPreviewDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.bindPreviewDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.bindPreviewDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.bindRecordTypeColumn,
            this.bindRecordNameColumn,
            this.bindRecordContentColumn,
            this.bindRecordTtlColumn});
            this.bindPreviewDataGridView.Location = new System.Drawing.Point(13, 142);
            this.bindPreviewDataGridView.Name = "bindPreviewDataGridView";
            this.bindPreviewDataGridView.ReadOnly = true;
            this.bindPreviewDataGridView.RowHeadersVisible = false;
            this.bindPreviewDataGridView.Size = new System.Drawing.Size(784, 285);
            this.bindPreviewDataGridView.TabIndex = 6;
            // 
            // bindRecordTypeColumn
            // 
            this.bindRecordTypeColumn.HeaderText = "Tipo";
            this.bindRecordTypeColumn.Name = "bindRecordTypeColumn";
            this.bindRecordTypeColumn.ReadOnly = true;
            // 
            // bindRecordNameColumn
            // 
            this.bindRecordNameColumn.HeaderText = "Nome";
            this.bindRecordNameColumn.Name = "bindRecordNameColumn";
            this.bindRecordNameColumn.ReadOnly = true;
            // 
            // bindRecordContentColumn
            // 
            this.bindRecordContentColumn.HeaderText = "Contenuto";
            this.bindRecordContentColumn.Name = "bindRecordContentColumn";
            this.bindRecordContentColumn.ReadOnly = true;
            // 
            // bindRecordTtlColumn
            // 
            this.bindRecordTtlColumn.HeaderText = "TTL";
            this.bindRecordTtlColumn.Name = "bindRecordTtlColumn";
            this.bindRecordTtlColumn.ReadOnly = true;
            // 
            // previewStatusLabel
            // 
            this.previewStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.previewStatusLabel.Location = new System.Drawing.Point(13, 73);
            this.previewStatusLabel.Name = "previewStatusLabel";
            this.previewStatusLabel.Size = new System.Drawing.Size(784, 32);
            this.previewStatusLabel.TabIndex = 4;
            this.previewStatusLabel.Text = "Stato anteprima: nessun file selezionato";
            // 
            // previewNoticeLabel
            // 
            this.previewNoticeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.previewNoticeLabel.Location = new System.Drawing.Point(13, 107);
            this.previewNoticeLabel.Name = "previewNoticeLabel";
            this.previewNoticeLabel.Size = new System.Drawing.Size(784, 32);
            this.previewNoticeLabel.TabIndex = 5;
            this.previewNoticeLabel.Text = "L\'anteprima è informativa. Cloudflare determinerà l\'esito effettivo dell\'importaz" +
    "ione.";
            // 
            // detectedZoneLabel
            // 
            this.detectedZoneLabel.AutoSize = true;
            this.detectedZoneLabel.Location = new System.Drawing.Point(104, 52);
            this.detectedZoneLabel.Name = "detectedZoneLabel";
            this.detectedZoneLabel.Size = new System.Drawing.Size(12, 15);
            this.detectedZoneLabel.TabIndex = 3;
            this.detectedZoneLabel.Text = "-";
            // 
            // detectedZoneTitleLabel
            // 
            this.detectedZoneTitleLabel.AutoSize = true;
            this.detectedZoneTitleLabel.Location = new System.Drawing.Point(13, 52);
            this.detectedZoneTitleLabel.Name = "detectedZoneTitleLabel";
            this.detectedZoneTitleLabel.Size = new System.Drawing.Size(85, 15);
            this.detectedZoneTitleLabel.TabIndex = 2;
            this.detectedZoneTitleLabel.Text = "Zona rilevata:";
            // 
            // browseBindFileButton
            // 
            this.browseBindFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseBindFileButton.Location = new System.Drawing.Point(587, 13);
            this.browseBindFileButton.Name = "browseBindFileButton";
            this.browseBindFileButton.Size = new System.Drawing.Size(100, 26);
            this.browseBindFileButton.TabIndex = 1;
            this.browseBindFileButton.Text = "Sfoglia...";
            this.browseBindFileButton.UseVisualStyleBackColor = true;
            this.browseBindFileButton.Click += new System.EventHandler(this.browseBindFileButton_Click);
            // 
            // closeFileButton
            // 
            this.closeFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeFileButton.Enabled = false;
            this.closeFileButton.Location = new System.Drawing.Point(693, 13);
            this.closeFileButton.Name = "closeFileButton";
            this.closeFileButton.Size = new System.Drawing.Size(112, 26);
            this.closeFileButton.TabIndex = 2;
            this.closeFileButton.Text = "Chiudi file";
            this.closeFileButton.UseVisualStyleBackColor = true;
            this.closeFileButton.Click += new System.EventHandler(this.closeFileButton_Click);
            // 
            // bindFilePathTextBox
            // 
            this.bindFilePathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bindFilePathTextBox.Location = new System.Drawing.Point(13, 14);
            this.bindFilePathTextBox.Name = "bindFilePathTextBox";
            this.bindFilePathTextBox.ReadOnly = true;
            this.bindFilePathTextBox.Size = new System.Drawing.Size(568, 23);
            this.bindFilePathTextBox.TabIndex = 0;
            // 
            // openBindFileDialog
            // 
            this.openBindFileDialog.Filter = "File di zona BIND (*.zone;*.bind)|*.zone;*.bind|Tutti i file (*.*)|*.*";
            this.openBindFileDialog.Title = "Seleziona un file BIND";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 590);
            this.Controls.Add(this.mainTabControl);
            this.Controls.Add(this.destinationAccountComboBox);
            this.Controls.Add(this.destinationAccountLabel);
            this.Controls.Add(this.connectionStatusLabel);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.apiTokenTextBox);
            this.Controls.Add(this.apiTokenLabel);
            this.MinimumSize = new System.Drawing.Size(700, 510);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cloudflare Zone Importer";
            this.mainTabControl.ResumeLayout(false);
            this.zonesTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dnsRecordsDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.zonesDataGridView)).EndInit();
            this.importTabPage.ResumeLayout(false);
            this.importTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindPreviewDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
