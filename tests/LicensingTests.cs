/*
 * Checks key validation, the free-key form and both encryption helpers. The tests share a fixed
 * data folder, a registry key and Windows Forms state, so parallel runs are off, and xUnit builds
 * a fresh instance per test, running the constructor before and Dispose after each.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnCryptDecrypt;
using LicensingDLLForSetupFactory;
using LicensingDLLForSetupFactory.BraroVel1;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LicensingTests : IDisposable
{
    const string DataFolder = "C:\\Weather4U_LicensingData";
    const string Settings = "HKEY_CURRENT_USER\\Software\\BraroVel\\LicenseSettings";
    readonly RegistryScope registry = new RegistryScope(Registry.CurrentUser, "Software\\BraroVel");

    /// <summary>
    /// Removing the value makes every test start as if no key had been issued; false keeps
    /// DeleteValue from throwing when it is already gone.
    /// </summary>
    public LicensingTests()
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\BraroVel\\LicenseSettings", true))
            if (key != null)
                key.DeleteValue("GotALicenseAlready??", false);
    }

    public void Dispose()
    {
        registry.Dispose();
    }

    [Fact]
    public void EveryKeyIsRefusedAndTheDataFolderRemoved()
    {
        // Both a short key and a five-group key are refused, since the validator answers Invalid
        // to every key; each refusal is expected to leave no data folder.
        foreach (string key in new[] { "ABCDE-12345", "29D44-F3743-191C7-0729A-EA369" })
        {
            Assert.Equal("License Not Valid...Invalid License Key", new LicensingCode().ValidateLicenseKey(key));
            Assert.False(Directory.Exists(DataFolder));
        }
    }

    [Fact]
    public void ASuretyFileThatIsNotValidatedIsRemoved()
    {
        Directory.CreateDirectory(DataFolder);
        File.WriteAllText(DataFolder + "\\Surety.xml", "<surety />");
        new LicensingCode().ValidateLicenseKey("ABCDE-12345");
        Assert.False(Directory.Exists(DataFolder));
        Assert.False(File.Exists(DataFolder + "\\Surety.xml"));
    }

    [Fact]
    public void GenerateLicenseKeyShowsTheFormThatMakesCopiesAndCloses()
    {
        string key = null, status = null, copied = null;
        // The timer ticks on the message loop of the form GenerateLicenseKey shows and stops
        // itself so the steps run once; the assertions rely on that call returning only after the
        // form closes.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            Form form = Application.OpenForms.Cast<Form>().Single(f => f.Name == "GenerateFreeLicenseKeyForm");
            Generate(form, "Jane Doe", "5");
            key = form.Controls["LicenseKeyTextbox"].Text;
            status = form.Controls["StatusLabel"].Text;
            ((Button)form.Controls["LicenseKeyCopy"]).PerformClick();
            copied = Clipboard.GetText();
            ((Button)form.Controls["CloseBtn"]).PerformClick();
        };
        timer.Start();
        new LicensingCode().GenerateLicenseKey();
        Assert.Equal("Generating your Free License Key... Done", status);
        Assert.Equal(new AutoInstallKeyGenDLL.AutoKeyGen().CreateKey("Jane Doe", 5), key);
        Assert.Equal(key, copied);
    }

    /// <summary>
    /// Registry.GetValue returns the given default, here null, when the value is absent, so these
    /// rows also prove no issued-key flag was written.
    /// </summary>
    [Theory]
    [InlineData("", "5", "You Must Enter a Name")]
    [InlineData("Jane Doe", "", "You Must Put How Many Violation Limits")]
    [InlineData("Jane Doe", "15", "Sorry But Your License Key Could not be generated")]
    public void GenerateRefusesAMissingNameOrLimitAndALimitOver14(string name, string limit, string status)
    {
        using (var form = new GenerateFreeLicenseKeyForm())
        {
            form.Show();
            Generate(form, name, limit);
            Assert.StartsWith(status, form.Controls["StatusLabel"].Text);
            Assert.Equal("", form.Controls["LicenseKeyTextbox"].Text);
            Assert.Null(Registry.GetValue(Settings, "GotALicenseAlready??", null));
        }
    }

    [Fact]
    public void ASecondKeyIsRefused()
    {
        using (var form = new GenerateFreeLicenseKeyForm())
        {
            form.Show();
            // 14 is accepted, so the flag is then set and the second request is refused even under
            // another name.
            Generate(form, "Jane Doe", "14");
            Assert.NotEqual("", form.Controls["LicenseKeyTextbox"].Text);
            Generate(form, "John Doe", "3");
            Assert.StartsWith("Sorry You Already Have A Key.", form.Controls["StatusLabel"].Text);
        }
    }

    /// <summary>
    /// Controls[name] searches only the form's direct children by Name.
    /// </summary>
    static void Generate(Form form, string name, string limit)
    {
        form.Controls["YourNameIs1"].Text = name;
        form.Controls["ViolationLimitTextbox"].Text = limit;
        ((Button)form.Controls["Button2"]).PerformClick();
    }

    [Fact]
    public void CryptorEngineDecryptsWhatItEncrypts()
    {
        string secret = CryptorEngine.Encrypt("Weather4U licence", true);
        Assert.NotEqual("Weather4U licence", secret);
        Assert.Equal("Weather4U licence", CryptorEngine.Decrypt(secret, true));
    }

    [Fact]
    public void EncryptAndDecryptRoundTripsAndAnswersBadTextWithTheError()
    {
        string secret = EncryptAndDecrypt.Encrypt("True");
        Assert.NotEqual("True", secret);
        Assert.Equal("True", EncryptAndDecrypt.Decrypt(secret));
        // Text that isn't Base-64 gives back the error message as the result instead of throwing.
        Assert.Contains("Base-64", EncryptAndDecrypt.Decrypt("not base64!"));
    }
}
