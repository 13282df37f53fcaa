using System.Reflection;

// The program's version is the one it names (About, the update check, the log).
[assembly: AssemblyVersion(PDAClient.VersionConstants.Version)]
