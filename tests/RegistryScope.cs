using System;
using Microsoft.Win32;

/// <summary>Removes again the first key on a registry path that was not there before the test wrote under it.</summary>
sealed class RegistryScope : IDisposable
{
    readonly RegistryKey root;
    readonly string missing;

    public RegistryScope(RegistryKey root, string path)
    {
        this.root = root;
        string[] names = path.Split('\\');
        for (int i = 1; i <= names.Length && missing == null; i++)
            using (RegistryKey key = root.OpenSubKey(string.Join("\\", names, 0, i)))
                if (key == null)
                    missing = string.Join("\\", names, 0, i);
    }

    public void Dispose()
    {
        if (missing != null)
            root.DeleteSubKeyTree(missing, false);
    }
}
