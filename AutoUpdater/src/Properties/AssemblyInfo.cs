using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("braveBex-Updater")]
[assembly: AssemblyProduct("braveBex-Updater")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
