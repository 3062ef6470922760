using System;
using System.Reflection;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.0.50.19461")]
static class ThisAssembly
{
    /// <summary>
    /// The version assigned to this assembly.
    /// </summary>
    internal const string AssemblyVersion = "0.0.0.0";

/// <summary>
    /// The version assigned to this assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "0.0.0.457";

/// <summary>
    /// The full git hash of the commit this build is based on.
    /// </summary>
    internal const string GitCommitId = "fd51f3153fb913fa243b78f321e0cb7372f938f1";

/// <summary>
    /// The date of the commit indicated in <see cref="GitCommitId"/>.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637245657040000000, DateTimeKind.Utc);

/// <summary>
    /// The display name of this assembly.
    /// </summary>
    internal const string AssemblyName = "LMNGramCountGeneration";

/// <summary>
    /// The display name of this assembly.
    /// </summary>
    internal const string AssemblyTitle = "LMNGramCountGeneration";

/// <summary>
    /// The configuration of this assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

/// <summary>
    /// The informational version of this assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "0.0.0+fd51f3153f";

/// <summary>
    /// The default namespace of the project (using Visual Studio terminology).
    /// </summary>
    internal const string RootNamespace = "LMNGramCountGeneration";
}
