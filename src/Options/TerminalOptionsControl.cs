/*
 * Builds the designer-laid-out page titled Communication that edits TerminalOptions. It has text
 * boxes for host, user and password, a check box for auto open, and a drop-down list limited to
 * CRLF, CR and LF, which matches the SendTermination default. Each editable control's Tag pairs a
 * control property, Text or Checked, with a TerminalOptions property path, and every path names a
 * property declared in TerminalOptions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Controls;

namespace LORREVEX.Options {
	public class TerminalOptionsControl : OptionsControl {
		private Label remoteHostLabel;
		private TextBox remoteHostTextBox;
		private Label userLabel;
		private TextBox userTextBox;
		private Label passwordLabel;
		private TextBox passwordTextBox;
		private CheckBox autoOpenCheckBox;
		private Label label1;
		private LORREVEXLabel lorrevexLabel1;
		private LORREVEXComboBox lorrevexComboBox1;
		private Label label2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public TerminalOptionsControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TerminalOptionsControl));
			this.remoteHostLabel = new System.Windows.Forms.Label();
			this.remoteHostTextBox = new System.Windows.Forms.TextBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.userTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.autoOpenCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lorrevexLabel1 = new LORREVEX.Framework.Controls.LORREVEXLabel();
			this.lorrevexComboBox1 = new LORREVEX.Framework.Controls.LORREVEXComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// remoteHostLabel
			// 
			this.remoteHostLabel.AutoSize = false;
			this.remoteHostLabel.Location = new System.Drawing.Point(9, 9);
			this.remoteHostLabel.Name = "remoteHostLabel";
			this.remoteHostLabel.Size = new System.Drawing.Size(110, 30);
			this.remoteHostLabel.TabIndex = 152;
			this.remoteHostLabel.Text = "Remote host / " +
				"Interface";
			// 
			// remoteHostTextBox
			// 
			this.remoteHostTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.remoteHostTextBox.Location = new System.Drawing.Point(125, 14);
			this.remoteHostTextBox.Name = "remoteHostTextBox";
			this.remoteHostTextBox.Size = new System.Drawing.Size(247, 20);
			this.remoteHostTextBox.TabIndex = 153;
			this.remoteHostTextBox.Tag = "Text:TerminalOptions.HostName";
			// 
			// userLabel
			// 
			this.userLabel.AutoSize = true;
			this.userLabel.Location = new System.Drawing.Point(9, 68);
			this.userLabel.Name = "userLabel";
			this.userLabel.Size = new System.Drawing.Size(29, 13);
			this.userLabel.TabIndex = 154;
			this.userLabel.Text = "User";
			// 
			// userTextBox
			// 
			this.userTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.userTextBox.Location = new System.Drawing.Point(125, 65);
			this.userTextBox.Name = "userTextBox";
			this.userTextBox.Size = new System.Drawing.Size(247, 20);
			this.userTextBox.TabIndex = 155;
			this.userTextBox.Tag = "Text:TerminalOptions.User";
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(9, 94);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(53, 13);
			this.passwordLabel.TabIndex = 156;
			this.passwordLabel.Text = "Password";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.passwordTextBox.Location = new System.Drawing.Point(125, 91);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(247, 20);
			this.passwordTextBox.TabIndex = 157;
			this.passwordTextBox.Tag = "Text:TerminalOptions.Password";
			// 
			// autoOpenCheckBox
			// 
			this.autoOpenCheckBox.AutoSize = true;
			this.autoOpenCheckBox.Location = new System.Drawing.Point(125, 117);
			this.autoOpenCheckBox.Name = "autoOpenCheckBox";
			this.autoOpenCheckBox.Size = new System.Drawing.Size(75, 17);
			this.autoOpenCheckBox.TabIndex = 158;
			this.autoOpenCheckBox.Tag = "Checked:TerminalOptions.AutoOpen";
			this.autoOpenCheckBox.Text = "Auto open";
			this.autoOpenCheckBox.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = false;
			this.label1.Location = new System.Drawing.Point(3, 178);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(363, 121);
			this.label1.TabIndex = 159;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// lorrevexLabel1
			// 
			this.lorrevexLabel1.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
			this.lorrevexLabel1.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
			this.lorrevexLabel1.AutoSize = true;
			this.lorrevexLabel1.Location = new System.Drawing.Point(125, 36);
			this.lorrevexLabel1.Name = "lorrevexLabel1";
			this.lorrevexLabel1.Size = new System.Drawing.Size(215, 26);
			this.lorrevexLabel1.TabIndex = 160;
			this.lorrevexLabel1.TestMode = LORREVEX.Framework.Options.TestMode.None;
			this.lorrevexLabel1.Text = "Numbers that start with \"0\" imply octal.\r\nAll other numbers are interpreted as de" +
				"cimal.";
			this.lorrevexLabel1.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
			// 
			// lorrevexComboBox1
			// 
			this.lorrevexComboBox1.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
			this.lorrevexComboBox1.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
			this.lorrevexComboBox1.DoubleValue = -1;
			this.lorrevexComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lorrevexComboBox1.Items.AddRange(new object[] {
            "CRLF",
            "CR",
            "LF"});
			this.lorrevexComboBox1.Location = new System.Drawing.Point(125, 140);
			this.lorrevexComboBox1.Name = "lorrevexComboBox1";
			this.lorrevexComboBox1.Persistent = false;
			this.lorrevexComboBox1.SetEvent = null;
			this.lorrevexComboBox1.SetString = null;
			this.lorrevexComboBox1.SetValue = null;
			this.lorrevexComboBox1.Size = new System.Drawing.Size(75, 21);
			this.lorrevexComboBox1.StringValue = "";
			this.lorrevexComboBox1.TabIndex = 161;
			this.lorrevexComboBox1.Tag = "Text:TerminalOptions.SendTermination";
			this.lorrevexComboBox1.TestMode = LORREVEX.Framework.Options.TestMode.None;
			this.lorrevexComboBox1.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 143);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(93, 13);
			this.label2.TabIndex = 162;
			this.label2.Text = "Send end of string";
			// 
			// TerminalOptionsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lorrevexComboBox1);
			this.Controls.Add(this.lorrevexLabel1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.autoOpenCheckBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.userLabel);
			this.Controls.Add(this.userTextBox);
			this.Controls.Add(this.remoteHostLabel);
			this.Controls.Add(this.remoteHostTextBox);
			this.Name = "TerminalOptionsControl";
			this.Size = new System.Drawing.Size(385, 318);
			this.Title = "Communication";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
