/*
 * Form for creating a free license key from a name and a violation limit of at most 14.
 * Button2_Click_2 is the handler wired to the Generate button. It decrypts a flag stored in the
 * LicenseSettings registry key under HKEY_CURRENT_USER into string40 and checks the inputs and the
 * current AppLicense. It then either shows the key already stored in the registry or asks
 * AutoKeyGen.CreateKey for a new one and writes the encrypted "True" flag back. The status label
 * reports every outcome. Other buttons copy the key to the clipboard or close the form.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LomaCons.InstallKey.ClientSide;
using LomaCons.InstallKey.Common;
using Microsoft.Win32;

using EnCryptDecrypt;
using AutoInstallKeyGenDLL;
using System.ServiceModel;


namespace LicensingDLLForSetupFactory
{
    class GenerateFreeLicenseKeyForm : Form
    {
        /// <summary>
        /// Recreated on each click so that HasValidLicense reflects the license state at that
        /// moment.
        /// </summary>
        AppLicense cl;

        byte[] byte12 = new byte[1];
        /// <summary>
        /// Plain flag text "True"; string25 holds its EncryptAndDecrypt.Encrypt form, which is what
        /// Button2_Click_2 writes to the registry.
        /// </summary>
        string string12;
        internal string string18;

        byte[] byte13 = new byte[1];
        string string25;
        AutoKeyGen GenerateLicenseKey = new AutoKeyGen();
        EncryptAndDecrypt encrypt = new EncryptAndDecrypt();
        TextBox LicenseKeyTextbox;

        Label LicenseKeyLabel;

        TextBox ViolationLimitTextbox;

        Label StatusLabel;
        Label StatusLabelInformationLabel;

        Label ViolationLimitInfoLabel;
        Label YourNameIs;
        TextBox YourNameIs1;

        /// <summary>
        /// Decrypted registry flag: "True" means a key was already generated, and any other value
        /// allows a new one.
        /// </summary>
        string string40;
        Button Button2;

        //These Are The Controllers

        Button LicenseKeyCopy;
        Button CloseBtn;

        public GenerateFreeLicenseKeyForm()
        {
            InitializeComponent();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
           


        }

        private void Button3_Click(object sender, EventArgs e)
        {
            LicenseKeyTextbox.SelectAll();
            LicenseKeyTextbox.Copy();


        }

        /// <summary>
        /// Runs the same checks as Button2_Click_2, but it never reads the registry flag, so
        /// string40 keeps whatever the last Button2_Click_2 run left in it (null before any run),
        /// and it writes the plain string12 instead of string25.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            try
            {
                FileSuretyStorage fileSuretyStorage = new FileSuretyStorage(@"C:\Weather4U_LicensingData\Surety.xml");

                cl = new AppLicense();
                string12 = "True";
                string25 = EncryptAndDecrypt.Encrypt(string12);

                EncryptAndDecrypt.Encrypt("False");

                int FirstNullOrEmptyOrWhitespace;
                int.TryParse(ViolationLimitTextbox.Text.ToString(), out FirstNullOrEmptyOrWhitespace);

                if (string.IsNullOrEmpty(YourNameIs1.Text))
                {
                    StatusLabel.Text = "You Must Enter a Name For the License Key to be generated.";

                }

                else if (cl.HasValidLicense == true)
                {
                    StatusLabel.Text = "You Are Already Licensed, Do you Need More violation limits? If so please email us at license_requests@licensing.example. A New License Key will not be generated.";
                }
                else if (string.IsNullOrEmpty(ViolationLimitTextbox.Text))
                {
                    StatusLabel.Text = "You Must Put How Many Violation Limits you want. That Is Less Than Or Equal To 14.";
                }

                else if (FirstNullOrEmptyOrWhitespace > 14)
                {
                    StatusLabel.Text = "Sorry But Your License Key Could not be generated, Because Only 14 Violation Limits Or Less Are Allowed.";
                }

                else if (FirstNullOrEmptyOrWhitespace <= 14)
                {


                if (string40 == "True")
                {
                    StatusLabel.Text = "Sorry You Already Have A Key. A New License Key will not be generated. Your License Key(The One You Already Have) Has Been Put in The License Key Textbox For your Convenience.";

                    LicenseKeyTextbox.Text = System.Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "LicenseKey", ""));

                }

                else if (string40 == "False")
                {
                    StatusLabel.Text = "Generating your Free License Key...";
                    int Iteration22 = System.Convert.ToInt32(ViolationLimitTextbox.Text);

                    LicenseKeyTextbox.Text = GenerateLicenseKey.CreateKey((YourNameIs1.Text), Iteration22);


                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "GotALicenseAlready??", string12);


                    StatusLabel.Text = "Generating your Free License Key... Done";


                }
                else
                {
                    StatusLabel.Text = "Generating your Free License Key...";
                    int Iteration22 = System.Convert.ToInt32(ViolationLimitTextbox.Text);

                    LicenseKeyTextbox.Text = GenerateLicenseKey.CreateKey((YourNameIs1.Text), Iteration22);

                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "GotALicenseAlready??", string12);

              
                    StatusLabel.Text = "Generating your Free License Key... Done";

                }
            }
            }

            catch (Exception ex)
            {



            }


        }

        private void Button3_Click_1(object sender, EventArgs e)
        {
            LicenseKeyTextbox.SelectAll();
            LicenseKeyTextbox.Copy();
        }

        /// <summary>
        /// ViolationLimitTextbox gets MaxLength 2, so typed limits stay within two characters
        /// before the 14 check. The Generate, copy and close buttons are wired to Button2_Click_2,
        /// LicenseKeyCopy_Click and CloseBtn_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.LicenseKeyTextbox = new System.Windows.Forms.TextBox();
            this.LicenseKeyLabel = new System.Windows.Forms.Label();
            this.ViolationLimitTextbox = new System.Windows.Forms.TextBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.StatusLabelInformationLabel = new System.Windows.Forms.Label();
            this.ViolationLimitInfoLabel = new System.Windows.Forms.Label();
            this.YourNameIs = new System.Windows.Forms.Label();
            this.YourNameIs1 = new System.Windows.Forms.TextBox();
            this.Button2 = new System.Windows.Forms.Button();
         
            //
            // LicenseKeyCopy
            //
         
            this.LicenseKeyCopy = new System.Windows.Forms.Button();
          
            //
            //CloseBtn
            //
            this.CloseBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LicenseKeyTextbox
            // 
            this.LicenseKeyTextbox.Location = new System.Drawing.Point(2, 30);
            this.LicenseKeyTextbox.Name = "LicenseKeyTextbox";
            this.LicenseKeyTextbox.Size = new System.Drawing.Size(755, 20);
            this.LicenseKeyTextbox.TabIndex = 0;
            
            // 
            // LicenseKeyLabel
            // 
            this.LicenseKeyLabel.AutoSize = true;
            this.LicenseKeyLabel.Location = new System.Drawing.Point(12, 9);
            this.LicenseKeyLabel.Name = "LicenseKeyLabel";
            this.LicenseKeyLabel.Size = new System.Drawing.Size(68, 13);
            this.LicenseKeyLabel.TabIndex = 1;
            this.LicenseKeyLabel.Text = "License Key:";
            // 
            // ViolationLimitTextbox
            // 
            this.ViolationLimitTextbox.Location = new System.Drawing.Point(657, 75);
            this.ViolationLimitTextbox.MaxLength = 2;
            this.ViolationLimitTextbox.Name = "ViolationLimitTextbox";
            this.ViolationLimitTextbox.Size = new System.Drawing.Size(100, 20);
            this.ViolationLimitTextbox.TabIndex = 2;
            //
            // StatusLabel
            //
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusLabel.Location = new System.Drawing.Point(93, 426);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(97, 33);
            this.StatusLabel.TabIndex = 3;
            this.StatusLabel.Text = "Status";
            // 
            // StatusLabelInformationLabel
            // 
            this.StatusLabelInformationLabel.AutoSize = true;
            this.StatusLabelInformationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusLabelInformationLabel.Location = new System.Drawing.Point(-4, 426);
            this.StatusLabelInformationLabel.Name = "StatusLabelInformationLabel";
            this.StatusLabelInformationLabel.Size = new System.Drawing.Size(105, 33);
            this.StatusLabelInformationLabel.TabIndex = 4;
            this.StatusLabelInformationLabel.Text = "Status:";
            // 
            // ViolationLimitInfoLabel
            // 
            this.ViolationLimitInfoLabel.AutoSize = true;
            this.ViolationLimitInfoLabel.Location = new System.Drawing.Point(665, 59);
            this.ViolationLimitInfoLabel.Name = "ViolationLimitInfoLabel";
            this.ViolationLimitInfoLabel.Size = new System.Drawing.Size(74, 13);
            this.ViolationLimitInfoLabel.TabIndex = 5;
            this.ViolationLimitInfoLabel.Text = "Violation Limit:";
            // 
            // YourNameIs
            // 
            this.YourNameIs.AutoSize = true;
            this.YourNameIs.Location = new System.Drawing.Point(12, 102);
            this.YourNameIs.Name = "YourNameIs";
            this.YourNameIs.Size = new System.Drawing.Size(90, 13);
            this.YourNameIs.TabIndex = 6;
            this.YourNameIs.Text = "Name(Required!):";
            // 
            // YourNameIs1
            // 
            this.YourNameIs1.Location = new System.Drawing.Point(2, 118);
            this.YourNameIs1.Name = "YourNameIs1";
            this.YourNameIs1.Size = new System.Drawing.Size(764, 20);
            this.YourNameIs1.TabIndex = 7;
            // 
            // Button2
            // 
            this.Button2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.Button2.Location = new System.Drawing.Point(2, 167);
            this.Button2.Name = "Button2";
            this.Button2.Size = new System.Drawing.Size(432, 122);
            this.Button2.TabIndex = 8;
            this.Button2.Text = "Generate!";
            this.Button2.UseVisualStyleBackColor = false;
            this.Button2.Click += new System.EventHandler(this.Button2_Click_2);
            //
            // LicenseKeyCopy
            //
            this.LicenseKeyCopy.Location = new System.Drawing.Point(2, 54);
            this.LicenseKeyCopy.Name = "LicenseKeyCopy";
            this.LicenseKeyCopy.Size = new System.Drawing.Size(232, 23);
            this.LicenseKeyCopy.TabIndex = 0;
            this.LicenseKeyCopy.Text = "Copy License Key";
            this.LicenseKeyCopy.Click += new System.EventHandler(this.LicenseKeyCopy_Click);
            //
            //CloseBtn
            //
            this.CloseBtn.Location = new System.Drawing.Point(440, 167);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(311, 122);
            this.CloseBtn.TabIndex = 9;
            this.CloseBtn.Text = "Close";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // GenerateFreeLicenseKeyForm
            // 
            this.ClientSize = new System.Drawing.Size(769, 490);
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.LicenseKeyCopy);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.YourNameIs1);
            this.Controls.Add(this.YourNameIs);
            this.Controls.Add(this.ViolationLimitInfoLabel);
            this.Controls.Add(this.StatusLabelInformationLabel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.ViolationLimitTextbox);
            this.Controls.Add(this.LicenseKeyLabel);
            this.Controls.Add(this.LicenseKeyTextbox);
            this.Name = "GenerateFreeLicenseKeyForm";
            this.Text = "Generate Free License Key Form";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Button2_Click_2(object sender, EventArgs e)
        {
            try
            {


                cl = new AppLicense();

                string12 = "True";






                string25 = EncryptAndDecrypt.Encrypt(string12);


                EncryptAndDecrypt.Encrypt("False");

                // If the value is missing, the literal default "false" is passed to Decrypt. If
                // the whole key is missing, GetValue returns null and Convert.ToString turns it
                // into an empty string.
                string40 = EncryptAndDecrypt.Decrypt(System.Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "GotALicenseAlready??", "false")));

                int FirstNullOrEmptyOrWhitespace;
                // Text that fails to parse yields 0. For "7", TryParse yields 7, which passes the
                // <= 14 test and is parsed again by Convert.ToInt32 below.
                int.TryParse(ViolationLimitTextbox.Text.ToString(), out FirstNullOrEmptyOrWhitespace);

                // The checks run in this order, and the first match sets the status: empty name,
                // existing valid license, empty limit, limit above 14.
                if (string.IsNullOrEmpty(YourNameIs1.Text))
                {
                    StatusLabel.Text = "You Must Enter a Name For the License Key to be generated.";

                }

                else if (cl.HasValidLicense == true)
                {
                    StatusLabel.Text = "You Are Already Licensed, Do you Need More violation limits? If so please email us at license_requests@licensing.example. A New License Key will not be generated.";
                }
                else if (string.IsNullOrEmpty(ViolationLimitTextbox.Text))
                {
                    StatusLabel.Text = "You Must Put How Many Violation Limits you want. That Is Less Than Or Equal To 14.";
                }

                else if (FirstNullOrEmptyOrWhitespace > 14)
                {
                    StatusLabel.Text = "Sorry But Your License Key Could not be generated, Because Only 14 Violation Limits Or Less Are Allowed.";
                }

                else if (FirstNullOrEmptyOrWhitespace <= 14)
                {


                    // Only an exact, case-sensitive "True" after decryption reuses the stored key
                    // instead of generating a new one.
                    if (string40 == "True")
                    {
                        StatusLabel.Text = "Sorry You Already Have A Key. A New License Key will not be generated. Your License Key(The One You Already Have) Has Been Put in The License Key Textbox For your Convenience.";

                        // Shows the LicenseKey registry value, or empty text if it is absent; this
                        // form itself writes only the flag value, never LicenseKey.
                        LicenseKeyTextbox.Text = System.Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "LicenseKey", ""));

                    }

                    else if (string40 == "False")
                    {
                        StatusLabel.Text = "Generating your Free License Key...";
                        int Iteration22 = System.Convert.ToInt32(ViolationLimitTextbox.Text);

                        LicenseKeyTextbox.Text = GenerateLicenseKey.CreateKey((YourNameIs1.Text), Iteration22);


                        // string25 is the encrypted "True" that the reuse branch above compares
                        // against after decryption.
                        Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "GotALicenseAlready??", string25);


                        StatusLabel.Text = "Generating your Free License Key... Done";


                    }
                    else
                    {
                        StatusLabel.Text = "Generating your Free License Key...";
                        int Iteration22 = System.Convert.ToInt32(ViolationLimitTextbox.Text);

                        LicenseKeyTextbox.Text = GenerateLicenseKey.CreateKey((YourNameIs1.Text), Iteration22);

                        Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings", "GotALicenseAlready??", string25);


                        StatusLabel.Text = "Generating your Free License Key... Done";

                    }
                }
            }

            catch (Exception ex)
            {



            }
        }

        private void LicenseKeyCopy_Click(object sender, EventArgs e)
        {
            // Copy acts on the selection only, so SelectAll first makes the whole key go to the
            // clipboard.
            LicenseKeyTextbox.SelectAll();
            LicenseKeyTextbox.Copy();
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            // For a form opened with ShowDialog, closing it makes ShowDialog return to
            // LicensingCode.GenerateLicenseKey.
            Close();
        }
    }
}
