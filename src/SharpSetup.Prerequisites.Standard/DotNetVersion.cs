/*
 * Enumerates the .NET Framework versions a setup can require, the packages it can install and two
 * restart choices, each member labelled by a Description attribute. The command-line host parses
 * the first two by member name, so renaming a member changes what it accepts.
 */
using System.ComponentModel;

namespace SharpSetup.Prerequisites.Standard
{
    /// <summary>Versions of .NET Framework that can be checked for.</summary>
    public enum DotNetVersion
    {
        [Description(".NET Framework 2.0")]
        DotNet20,
        [Description(".NET Framework 3.0")]
        DotNet30,
        [Description(".NET Framework 3.5")]
        DotNet35,
        /// <summary>
        /// Client Profile comes before Full here but after it in DotNetVersionFull, so a value
        /// can't be carried between the enums by number: DotNet40Client is 3 here and 4 there.
        /// </summary>
        [Description(".NET Framework 4.0 Client Profile")]
        DotNet40Client,
        [Description(".NET Framework 4.0 Full Profile")]
        DotNet40Full,
        [Description(".NET Framework 4.5")]
        DotNet45,
        [Description(".NET Framework 4.5.1")]
        DotNet451,
        [Description(".NET Framework 4.5.2")]
        DotNet452,
        [Description(".NET Framework 4.6")]
        DotNet46,
        [Description(".NET Framework 4.6.1")]
        DotNet461
    }

    /// <summary>Packages of .NET Framework that can be installed.</summary>
    public enum DotNetVersionFull
    {
        /// <summary>
        /// Only 2.0 SP2 comes as separate 32-bit and 64-bit packages.
        /// </summary>
        [Description(".NET Framework 2.0 SP2 (32-bit)")]
        DotNet20Sp2_x86,
        [Description(".NET Framework 2.0 SP2 (64-bit)")]
        DotNet20Sp2_x64,
        [Description(".NET Framework 3.5 SP1")]
        DotNet35Sp1,
        [Description(".NET Framework 4.0 Full Profile")]
        DotNet40Full,
        [Description(".NET Framework 4.0 Client Profile")]
        DotNet40Client,
        [Description(".NET Framework 4.5")]
        DotNet45,
        [Description(".NET Framework 4.5.2")]
        DotNet452,
        [Description(".NET Framework 4.6")]
        DotNet46,
        [Description(".NET Framework 4.6.1")]
        DotNet461
    }

    /// <summary>Whether the system is restarted when the installer asks for it.</summary>
    public enum RebootPolicy
    {
        [Description("Restart if requested")]
        IfRequested,
        [Description("Never restart")]
        Never
    }
}
