/*
 * Wraps one licence-server validator, built with fixed application settings and a surety file at a
 * fixed path; the licence state and key checks pass straight through to it.
 */
using LomaCons.InstallKey.ClientSide;
using LomaCons.InstallKey.Common;

namespace LicensingDLLForSetupFactory
{
    /// <summary>
    /// This program's licence, for "Weather4U", checked through the licence server's client.
    /// </summary>
    internal class AppLicense
    {
        private readonly ClientSideValidator validator;

        public AppLicense()
        {
            validator = new ClientSideValidator("Weather4U", "YOUR_PASSWORD", "YOUR_PUBLIC_KEY", "YOUR_PRIVATE_KEY");
            validator.SuretyStorage = new FileSuretyStorage("C:\\Weather4U_LicensingData\\Surety.xml");
        }

        public bool HasValidLicense
        {
            get { return validator.IsValidated; }
        }

        public EnumValidateResult ValidateKey(string key)
        {
            return validator.ValidateKey(key);
        }
    }
}
