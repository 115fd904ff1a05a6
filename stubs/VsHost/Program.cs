// Stand-in for the development environment (Visual Studio), for running the add-in here: the start
// does the environment's part. It loads the add-in named in WebConnectionAddin.AddIn, connects it,
// shows where its commands went, queries and runs the commands given, and unloads it.
//   VsHost.exe [--locale N] <page file> [command ...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;

namespace VsHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int locale = 1033;
            if (args.Length > 1 && args[0] == "--locale")
            {
                locale = int.Parse(args[1]);
                args = args.Skip(2).ToArray();
            }
            if (args.Length == 0)
            {
                Console.WriteLine("usage: VsHost.exe [--locale N] <page file> [command ...]");
                return 1;
            }

            // 1. Read the registration file and create the add-in's class.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XmlDocument registration = new XmlDocument();
            registration.Load(Path.Combine(folder, "WebConnectionAddin.AddIn"));
            string assembly = registration.SelectSingleNode("//*[local-name()='Assembly']").InnerText;
            string className = registration.SelectSingleNode("//*[local-name()='FullClassName']").InnerText;
            object addin = Assembly.LoadFrom(Path.Combine(folder, assembly)).CreateInstance(className);

            // 2. Connect it at startup.
            Dte dte = new Dte(args[0], locale);
            Array custom = new object[0];
            IDTExtensibility2 extensibility = (IDTExtensibility2)addin;
            extensibility.OnConnection(StandIn.Of<DTE2>(dte), ext_ConnectMode.ext_cm_Startup, StandIn.Of<AddIn>(dte.AddIn), ref custom);
            extensibility.OnStartupComplete(ref custom);
            foreach (Bar bar in dte.Bars.Items.Where(b => b.Items.Any(c => c.Command != null)))
                Console.WriteLine(bar.Name + ": " + string.Join(" | ", bar.Items.Select(c => c.Caption)));

            // 3. Query and run each command given.
            IDTCommandTarget target = (IDTCommandTarget)addin;
            foreach (string name in args.Skip(1))
            {
                string commandName = dte.AddIn.ProgID + "." + name;
                vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported;
                object text = null;
                target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                Console.WriteLine(name + " status: " + (status == 0 ? "Unsupported" : string.Join(", ",
                    Enum.GetValues(typeof(vsCommandStatus)).Cast<vsCommandStatus>().Where(s => s != 0 && (status & s) == s)
                        .Select(s => s.ToString().Replace("vsCommandStatus", "")))));
                if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                    continue;
                object varIn = null, varOut = null;
                bool handled = false;
                try
                {
                    target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
                    Console.WriteLine(name + " handled: " + handled);
                }
                catch (Exception e)
                {
                    Console.WriteLine(name + " failed: " + e.GetType().FullName + ": " + e.Message);
                }
            }

            // 4. Unload it at shutdown.
            extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // Unlike Visual Studio, this start never calls OnBeginShutdown before OnDisconnection,
            // so the commands left reflect OnDisconnection alone.
            Console.WriteLine("commands left: " + (dte.Commands.Items.Count == 0 ? "none" : string.Join(", ", dte.Commands.Items.Select(c => c.Name))));
            return 0;
        }
    }
}
