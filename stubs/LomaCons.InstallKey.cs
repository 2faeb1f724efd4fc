// Stand-in for LomaCons.InstallKey, the client of a licence server that can't be had here.
// It always refuses: no key is ever validated, and nothing is stored.
namespace LomaCons.InstallKey.Common
{
    public enum EnumValidateResult { Success, LimitExceed, Revoked, Invalid }
}

namespace LomaCons.InstallKey.ClientSide
{
    using LomaCons.InstallKey.Common;

    public class ClientSideValidator
    {
        public ClientSideValidator(string appName, string password, string publicKey, string privateKey)
        {
        }

        public FileSuretyStorage SuretyStorage { get; set; }

        public bool IsValidated
        {
            get { return false; }
        }

        public EnumValidateResult ValidateKey(string key)
        {
            return EnumValidateResult.Invalid;
        }
    }

    public class FileSuretyStorage
    {
        public FileSuretyStorage(string path)
        {
        }
    }

    public class ClientSideTesterUIP
    {
    }
}
