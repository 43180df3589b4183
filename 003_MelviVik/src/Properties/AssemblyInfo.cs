using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("MelviVik")]
[assembly: AssemblyDescription("Updates GARRALIA devices and CHECKERs with the images of the GARRALIA update server.")]
[assembly: AssemblyCompany("GARRALIA")]
[assembly: AssemblyProduct("MelviVik")]
[assembly: AssemblyCopyright("Copyright © GARRALIA")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("MelviVik.Tests")]
