/*
 * Shows a small window holding an InstallationProgress control and ties the control's listening to
 * the form's visibility. The constructor's InitializeComponent call wires the VisibleChanged
 * handler, so listening starts only once the form is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SharpSetup;

namespace Gui

{
	public class SilentModeProgressForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private global::SharpSetup.UI.Controls.InstallationProgress installationProgress1;
		public SilentModeProgressForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
    	
		/// <summary>
		/// This runs on every visibility change, so hiding the form stops listening and showing it
		/// again restarts it.
		/// </summary>
		private void SilentModeProgressForm_VisibleChanged(object sender, EventArgs e)
		{
			if(this.Visible)
			{
				this.installationProgress1.StartListening();
			}
			else
			{
				this.installationProgress1.StopListening();
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so it stays null here and the
				// check avoids a null dereference.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.installationProgress1 = new global::SharpSetup.UI.Controls.InstallationProgress();
			this.SuspendLayout();
			// 
			// installationProgress1
			// 
			this.installationProgress1.Location = new System.Drawing.Point(1, 3);
			this.installationProgress1.Name = "installationProgress1";
			this.installationProgress1.ShowDetails = true;
			this.installationProgress1.Size = new System.Drawing.Size(380, 237);
			this.installationProgress1.TabIndex = 0;
			// 
			// SilentModeProgressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(383, 240);
			this.Controls.Add(this.installationProgress1);
			this.Name = "SilentModeProgressForm";
			this.Text = "Please Wait....Updating.....";
			this.VisibleChanged += new System.EventHandler(this.SilentModeProgressForm_VisibleChanged);
			this.ResumeLayout(false);
			
		}
		#endregion
		
	}
}
