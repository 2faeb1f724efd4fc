// Stand-in for AutoInstallKeyGenDLL, the key generator library that can't be had here:
// the key is a digest of the name and the violation limit, in five groups of five.
using System;
using System.Security.Cryptography;
using System.Text;

namespace AutoInstallKeyGenDLL
{
    public class AutoKeyGen
    {
        public string CreateKey(string name, int violationLimit)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                string hex = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(name + "|" + violationLimit))).Replace("-", "");
                string[] groups = new string[5];
                for (int i = 0; i < groups.Length; i++)
                    groups[i] = hex.Substring(i * 5, 5);
                return string.Join("-", groups);
            }
        }
    }
}
