using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("itask")]
[assembly: AssemblyDescription("Desktop automation: projects of monitors, profiles, tasks and scenes")]
[assembly: AssemblyProduct("itask")]
[assembly: AssemblyCopyright("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("itask.Tests")]
// The log configuration ships beside the program and is read on the first log call.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config", Watch = true)]
