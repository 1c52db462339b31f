/*
 * Dialog that shows a zone name and its nameservers one per line in a read-only box. It can copy
 * them to the clipboard. The data constructor runs the parameterless one first, so all controls
 * exist before their text is set. A null or empty list leaves the copy button disabled and shows a
 * notice instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CloudflareZoneImporter
{
    internal class NameserverInfoForm : Form
    {
        private IContainer components = null;
        private Label zoneNameTitleLabel;
        private Label zoneNameValueLabel;
        private Label instructionsLabel;
        private TextBox nameserverTextBox;
        private Label nameserverAvailabilityLabel;
        private Button copyNameserversButton;
        private Button closeButton;

        public NameserverInfoForm()
        {
            InitializeComponent();
        }

        public NameserverInfoForm(string zoneName, IList<string> assignedNameServers) : this()
        {
            this.zoneNameValueLabel.Text = zoneName ?? string.Empty;

            // The early return skips the lines that enable copying, so the button stays disabled
            // when there is nothing to copy.
            if (assignedNameServers == null || assignedNameServers.Count == 0)
            {
                this.nameserverAvailabilityLabel.Text = "I nameserver non sono disponibili nella sessione corrente.";
                this.nameserverTextBox.Clear();
                this.copyNameserversButton.Enabled = false;
                return;
            }

            this.nameserverAvailabilityLabel.Text = string.Empty;
            // Multiline TextBox breaks lines on CRLF. For example, two servers become two lines.
            this.nameserverTextBox.Text = string.Join("\r\n", assignedNameServers);
            this.copyNameserversButton.Enabled = true;
        }

        private void copyNameserversButton_Click(object sender, EventArgs e)
        {
            // Nothing to copy, so the clipboard is left untouched.
            if (this.nameserverTextBox.TextLength == 0)
            {
                return;
            }

            try
            {
                Clipboard.SetText(this.nameserverTextBox.Text);
            }
            catch (ExternalException)
            {
                // Clipboard.SetText throws ExternalException when the clipboard can't be opened.
                // Reporting it keeps the dialog open so the text can be copied by hand.
                MessageBox.Show(this, "Non è stato possibile copiare i nameserver negli appunti. Selezionare il testo e copiarlo manualmente.", "Appunti non disponibili", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The copy button starts disabled, and only the data constructor enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.zoneNameTitleLabel = new System.Windows.Forms.Label();
            this.zoneNameValueLabel = new System.Windows.Forms.Label();
            this.instructionsLabel = new System.Windows.Forms.Label();
            this.nameserverTextBox = new System.Windows.Forms.TextBox();
            this.nameserverAvailabilityLabel = new System.Windows.Forms.Label();
            this.copyNameserversButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // zoneNameTitleLabel
            // 
            this.zoneNameTitleLabel.AutoSize = true;
            this.zoneNameTitleLabel.Location = new System.Drawing.Point(12, 15);
            this.zoneNameTitleLabel.Name = "zoneNameTitleLabel";
            this.zoneNameTitleLabel.Size = new System.Drawing.Size(38, 15);
            this.zoneNameTitleLabel.TabIndex = 0;
            this.zoneNameTitleLabel.Text = "Zona:";
            // 
            // zoneNameValueLabel
            // 
            this.zoneNameValueLabel.AutoSize = true;
            this.zoneNameValueLabel.Location = new System.Drawing.Point(56, 15);
            this.zoneNameValueLabel.Name = "zoneNameValueLabel";
            this.zoneNameValueLabel.Size = new System.Drawing.Size(12, 15);
            this.zoneNameValueLabel.TabIndex = 1;
            this.zoneNameValueLabel.Text = "-";
            // 
            // instructionsLabel
            // 
            this.instructionsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.instructionsLabel.Location = new System.Drawing.Point(12, 43);
            this.instructionsLabel.Name = "instructionsLabel";
            this.instructionsLabel.Size = new System.Drawing.Size(536, 38);
            this.instructionsLabel.TabIndex = 2;
            this.instructionsLabel.Text = "Utilizzare questi nameserver presso il registrar quando si è pronti ad attivare C" +
    "loudflare per il dominio.";
            // 
            // nameserverTextBox
            // 
            this.nameserverTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameserverTextBox.Location = new System.Drawing.Point(12, 84);
            this.nameserverTextBox.Multiline = true;
            this.nameserverTextBox.Name = "nameserverTextBox";
            this.nameserverTextBox.ReadOnly = true;
            this.nameserverTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.nameserverTextBox.Size = new System.Drawing.Size(536, 132);
            this.nameserverTextBox.TabIndex = 3;
            // 
            // nameserverAvailabilityLabel
            // 
            this.nameserverAvailabilityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameserverAvailabilityLabel.Location = new System.Drawing.Point(12, 222);
            this.nameserverAvailabilityLabel.Name = "nameserverAvailabilityLabel";
            this.nameserverAvailabilityLabel.Size = new System.Drawing.Size(536, 24);
            this.nameserverAvailabilityLabel.TabIndex = 4;
            // 
            // copyNameserversButton
            // 
            this.copyNameserversButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.copyNameserversButton.Enabled = false;
            this.copyNameserversButton.Location = new System.Drawing.Point(324, 253);
            this.copyNameserversButton.Name = "copyNameserversButton";
            this.copyNameserversButton.Size = new System.Drawing.Size(134, 27);
            this.copyNameserversButton.TabIndex = 5;
            this.copyNameserversButton.Text = "Copia negli appunti";
            this.copyNameserversButton.UseVisualStyleBackColor = true;
            this.copyNameserversButton.Click += new System.EventHandler(this.copyNameserversButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(464, 253);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(84, 27);
            this.closeButton.TabIndex = 6;
            this.closeButton.Text = "Chiudi";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // NameserverInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 292);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.copyNameserversButton);
            this.Controls.Add(this.nameserverAvailabilityLabel);
            this.Controls.Add(this.nameserverTextBox);
            this.Controls.Add(this.instructionsLabel);
            this.Controls.Add(this.zoneNameValueLabel);
            this.Controls.Add(this.zoneNameTitleLabel);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "NameserverInfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Nameserver Cloudflare";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
