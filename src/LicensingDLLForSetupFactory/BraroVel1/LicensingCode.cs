/*
 * Validates a license key through an AppLicense object and returns a status string describing the
 * outcome. ValidateLicenseKey makes sure the licensing data folder exists, binds a
 * ClientSideValidator to a Surety.xml file in it, and maps the EnumValidateResult of the key onto
 * a message. When that message marks the key as not valid, the folder and its surety file are
 * removed unless all three hold: the folder exists, the file exists and the validator reports
 * IsValidated. GenerateLicenseKey only opens the key generation form.
 */
using System;
using EnCryptDecrypt;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

using System.ServiceModel;
using System.Security.Cryptography;
using AutoInstallKeyGenDLL;
using LicensingDLLForSetupFactory;
using LomaCons.InstallKey.ClientSide;

using LomaCons.InstallKey.Common;
using Microsoft.VisualBasic;

namespace LicensingDLLForSetupFactory.BraroVel1
{
    public class LicensingCode
    {
        /// <summary>
        /// Starts from the empty string, so the result stays empty unless HasValidLicense or one of
        /// the four handled results sets a message.
        /// </summary>
        public string ValidateLicenseKey(string LicenseKey)
        {
            string text = null;
            ClientSideValidator clientSideValidator = null;
            ClientSideTesterUIP clientSideTesterUIP = new ClientSideTesterUIP();
            FileSuretyStorage fileSuretyStorage = null;
            string text2 = "";
            try
            {
                // The folder has to exist before FileSuretyStorage is given a path inside it.
                bool flag = !Directory.Exists("C:\\Weather4U_LicensingData");
                if (flag)
                {
                    Directory.CreateDirectory("C:\\Weather4U_LicensingData");
                }
                AppLicense appLicense = new AppLicense();
                clientSideValidator = new ClientSideValidator("Weather4U", "YOUR_PASSWORD", "YOUR_PUBLIC_KEY", "YOUR_PRIVATE_KEY");
                fileSuretyStorage = new FileSuretyStorage("C:\\Weather4U_LicensingData\\Surety.xml");
                clientSideValidator.SuretyStorage = fileSuretyStorage;
                // This only seeds the message; a ValidateKey result of Success, LimitExceed,
                // Revoked or Invalid overwrites it, so a currently valid license can still be
                // reported as not valid.
                bool hasValidLicense = appLicense.HasValidLicense;
                if (hasValidLicense)
                {
                    text2 = "License Valid!";
                }
                text = LicenseKey;
                EnumValidateResult enumValidateResult = appLicense.ValidateKey(text);
                bool flag2 = enumValidateResult == EnumValidateResult.Success;
                if (flag2)
                {
                    text2 = "License Valid!";
                }
                bool flag3 = enumValidateResult == EnumValidateResult.LimitExceed;
                if (flag3)
                {
                    text2 = "License Not Valid...Over Activation Limit";
                }
                bool flag4 = enumValidateResult == EnumValidateResult.Revoked;
                if (flag4)
                {
                    text2 = "License Not Valid...Key Revoked";
                }
                bool flag5 = enumValidateResult == EnumValidateResult.Invalid;
                if (flag5)
                {
                    text2 = "License Not Valid...Invalid License Key";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please Report The Following Error to BraroVel at support@licensing.example..." + ("A Error Has Occurred While trying to validate your license" + ex.Message));
                // This text matches none of the not-valid checks below, so a failed validation
                // never triggers the folder cleanup.
                text2 = "Not Good...A Error occurred";
            }
            // Only the not-valid messages lead to cleanup; "License Valid!" and the empty string
            // leave the folder as it is.
            bool flag6 = text2.Contains("License Not Valid...Licensing Failed") || text2.Contains("License Not Valid...Invalid License Key") || text2.Contains("License Not Valid...Key Revoked") || text2.Contains("License Not Valid...Over Activation Limit");
            if (flag6)
            {
                bool flag7 = Directory.Exists("C:\\Weather4U_LicensingData") & File.Exists("C:\\Weather4U_LicensingData\\Surety.xml") & clientSideValidator.IsValidated;
                if (!flag7)
                {
                    // Directory.Delete without the recursive flag throws IOException on a
                    // non-empty folder, so this succeeds only if the folder is empty.
                    bool flag8 = Directory.Exists("C:\\Weather4U_LicensingData") & !File.Exists("C:\\Weather4U_LicensingData\\Surety.xml");
                    if (flag8)
                    {
                        Directory.Delete("C:\\Weather4U_LicensingData");
                    }
                    else
                    {
                        bool flag9 = Directory.Exists("C:\\Weather4U_LicensingData") & File.Exists("C:\\Weather4U_LicensingData\\Surety.xml") & !clientSideValidator.IsValidated;
                        if (flag9)
                        {
                            // The file goes first so that the non-recursive folder delete can
                            // succeed when it was the folder's only entry.
                            File.Delete("C:\\Weather4U_LicensingData\\Surety.xml");
                            Directory.Delete("C:\\Weather4U_LicensingData");
                        }
                    }
                }
            }
            return text2;
        }
        
        public void GenerateLicenseKey()
        {
            // ShowDialog blocks until the form closes, and the using block then disposes it.
            using (GenerateFreeLicenseKeyForm generateFreeLicenseKeyForm = new GenerateFreeLicenseKeyForm())
            {
                generateFreeLicenseKeyForm.ShowDialog();
            }
        }
    }
}
