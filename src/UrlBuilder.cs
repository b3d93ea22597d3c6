/*
 * Provides a form where the user picks an entity logical name and enters a record GUID, then
 * builds a main.aspx record URL from the current connection and can open it. When the control
 * loads, the entity names are fetched in the background and bound to the combo box. Generate reads
 * ConnectionDetail to choose the host and path. Open passes the resulting text to the system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using McTools.Xrm.Connection;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using XrmToolBox;
using System.Diagnostics;
using Label = System.Windows.Forms.Label;


namespace Norverel.Tool.URLBuilder
{
    public class UrlBuilder : PluginBase
    {
        /// <summary>
        /// Only disposed in Dispose when non-null; InitializeComponent never assigns it here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public UrlBuilder()
        {
            InitializeComponent();
        }

        public override Image PluginLogo { get { return Properties.Resources.Logo; } }

        /// <summary>
        /// Returns silently with no connection, leaving the combo box empty. The request asks only
        /// for entity-level metadata, including unpublished changes, and runs on a worker thread.
        /// Sorted logical names become the result. A null metadata array yields one placeholder
        /// string, which GenerateButton_Click rejects by exact text.
        /// </summary>
        private void PopulateEntityList()
        {
            if (Service == null)
            {
                return;
            }

            WorkAsync("Loading Entity List...", (w, we) =>
            {
                var req = new RetrieveAllEntitiesRequest
                {
                    EntityFilters = EntityFilters.Entity,
                    RetrieveAsIfPublished = true
                };

                var res = (RetrieveAllEntitiesResponse)Service.Execute(req);

                var lst = new List<string>();

                if (res.EntityMetadata != null)
                {
                    lst.AddRange(res.EntityMetadata.OrderBy(entity => entity.LogicalName).Select(entity => entity.LogicalName));
                }
                else
                {
                    lst.Add("There is no Entity Available.");
                }
                
                we.Result = lst;
            },
            e =>
            {
                // On failure the combo box keeps its previous contents.
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message);
                    return;
                }

                EntityNameDdl.DataSource = e.Result;
            },
            e => { }, null, 340, 150);
        }

        private void GenerateButton_Click(object sender, EventArgs e)
        {
            // The GUID text is only checked for being non-empty, not for GUID format.
            if (EntityNameDdl.Text != "There is no Entity Available." && !string.IsNullOrEmpty(RecordGuidTextBox.Text))
            {
                var prefix = ConnectionDetail.UseSsl ? "https" : "http";

                var appUri = string.Empty;
                // For online or OSDP the host joins OrganizationUrlName and ServerName, e.g. "abc"
                // and "srv" give "abc.srv". IFD uses ServerName alone.
                if (ConnectionDetail.UseOnline || ConnectionDetail.UseOsdp)
                {
                    appUri = ConnectionDetail.OrganizationUrlName + "." + ConnectionDetail.ServerName;
                }
                else if (ConnectionDetail.UseIfd)
                {
                    appUri = ConnectionDetail.ServerName;
                }
                else
                {
                    // On-premises puts the organization in the path, e.g. server "srv", port
                    // "5555", org "org1" give "srv:5555/org1". An empty port drops the colon.
                    appUri = ConnectionDetail.ServerName + (!string.IsNullOrEmpty(ConnectionDetail.ServerPort) ? ":" + ConnectionDetail.ServerPort : "") + "/" + ConnectionDetail.Organization;
                }

                // etn comes from the bound string, and id is the raw textbox text, inserted
                // without encoding.
                GeneratedUrlTextBox.Text = $"{prefix}://{appUri}/main.aspx?etn={EntityNameDdl.SelectedValue}&pagetype=entityrecord&id={RecordGuidTextBox.Text}";
            }
            else
            {
                MessageBox.Show("Incomplete parameter required for the operation to complete.");
            }

        }

        /// <summary>
        /// Uses the textbox text as it stands, so manual edits after generating are what gets
        /// launched.
        /// </summary>
        private void OpenButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(GeneratedUrlTextBox.Text))
            {
                return;
            }

            ProcessStartInfo sInfo = new ProcessStartInfo(GeneratedUrlTextBox.Text);
            Process.Start(sInfo);
        }

        /// <summary>
        /// Runs on every load; without a connection at that point, no names are loaded.
        /// </summary>
        private void UrlBuilder_Load(object sender, EventArgs e)
        {
            PopulateEntityList();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.EntityNameLabel = new System.Windows.Forms.Label();
            this.EntityNameDdl = new System.Windows.Forms.ComboBox();
            this.RecordGuidLabel = new System.Windows.Forms.Label();
            this.RecordGuidTextBox = new System.Windows.Forms.TextBox();
            this.UrlLabel = new System.Windows.Forms.Label();
            this.GeneratedUrlTextBox = new System.Windows.Forms.TextBox();
            this.GenerateButton = new System.Windows.Forms.Button();
            this.OpenButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // EntityNameLabel
            // 
            this.EntityNameLabel.AutoSize = true;
            this.EntityNameLabel.Location = new System.Drawing.Point(25, 24);
            this.EntityNameLabel.Name = "EntityNameLabel";
            this.EntityNameLabel.Size = new System.Drawing.Size(64, 13);
            this.EntityNameLabel.TabIndex = 0;
            this.EntityNameLabel.Text = "Entity Name";
            // 
            // EntityNameDdl
            // 
            this.EntityNameDdl.FormattingEnabled = true;
            this.EntityNameDdl.Location = new System.Drawing.Point(117, 21);
            this.EntityNameDdl.Name = "EntityNameDdl";
            this.EntityNameDdl.Size = new System.Drawing.Size(209, 21);
            this.EntityNameDdl.TabIndex = 1;
            // 
            // RecordGuidLabel
            // 
            this.RecordGuidLabel.AutoSize = true;
            this.RecordGuidLabel.Location = new System.Drawing.Point(25, 58);
            this.RecordGuidLabel.Name = "RecordGuidLabel";
            this.RecordGuidLabel.Size = new System.Drawing.Size(67, 13);
            this.RecordGuidLabel.TabIndex = 2;
            this.RecordGuidLabel.Text = "Record Guid";
            // 
            // RecordGuidTextBox
            // 
            this.RecordGuidTextBox.Location = new System.Drawing.Point(117, 51);
            this.RecordGuidTextBox.Name = "RecordGuidTextBox";
            this.RecordGuidTextBox.Size = new System.Drawing.Size(209, 20);
            this.RecordGuidTextBox.TabIndex = 3;
            // 
            // UrlLabel
            // 
            this.UrlLabel.AutoSize = true;
            this.UrlLabel.Location = new System.Drawing.Point(28, 88);
            this.UrlLabel.Name = "UrlLabel";
            this.UrlLabel.Size = new System.Drawing.Size(82, 13);
            this.UrlLabel.TabIndex = 4;
            this.UrlLabel.Text = "Generated URL";
            // 
            // GeneratedUrlTextBox
            // 
            this.GeneratedUrlTextBox.Location = new System.Drawing.Point(31, 105);
            this.GeneratedUrlTextBox.Multiline = true;
            this.GeneratedUrlTextBox.Name = "GeneratedUrlTextBox";
            this.GeneratedUrlTextBox.Size = new System.Drawing.Size(295, 112);
            this.GeneratedUrlTextBox.TabIndex = 5;
            // 
            // GenerateButton
            // 
            this.GenerateButton.Location = new System.Drawing.Point(117, 223);
            this.GenerateButton.Name = "GenerateButton";
            this.GenerateButton.Size = new System.Drawing.Size(97, 23);
            this.GenerateButton.TabIndex = 6;
            this.GenerateButton.Text = "Generate URL";
            this.GenerateButton.UseVisualStyleBackColor = true;
            this.GenerateButton.Click += new System.EventHandler(this.GenerateButton_Click);
            // 
            // OpenButton
            // 
            this.OpenButton.Location = new System.Drawing.Point(218, 223);
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new System.Drawing.Size(108, 23);
            this.OpenButton.TabIndex = 7;
            this.OpenButton.Text = "Open in Browser";
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
            // 
            // UrlBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.OpenButton);
            this.Controls.Add(this.GenerateButton);
            this.Controls.Add(this.GeneratedUrlTextBox);
            this.Controls.Add(this.UrlLabel);
            this.Controls.Add(this.RecordGuidTextBox);
            this.Controls.Add(this.RecordGuidLabel);
            this.Controls.Add(this.EntityNameDdl);
            this.Controls.Add(this.EntityNameLabel);
            this.Name = "UrlBuilder";
            this.Size = new System.Drawing.Size(380, 271);
            this.Load += new System.EventHandler(this.UrlBuilder_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Assigned in InitializeComponent; the handlers read these directly.
        /// </summary>
        private Label EntityNameLabel;
        private ComboBox EntityNameDdl;
        private Label RecordGuidLabel;
        private TextBox RecordGuidTextBox;
        private Label UrlLabel;
        private TextBox GeneratedUrlTextBox;
        private Button GenerateButton;
        private Button OpenButton;
    }
}
