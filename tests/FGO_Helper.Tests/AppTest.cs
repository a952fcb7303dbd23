using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FGO_Helper.Tests
{
    /// <summary>
    /// Launches MainActivity on the stand-in device, against the replacement server with the sample
    /// data, in a data folder of its own; afterwards resets the app's static state, as a new process
    /// would have it.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected static readonly SheetServer.SheetServer Server;
        protected readonly string DataDir = Directory.CreateTempSubdirectory("fgo-device-").FullName;
        protected string Screen;

        static AppTest()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "FGO_Helper.slnx"))) root = Path.GetDirectoryName(root);
            string data = Path.Combine(root, "stubs", "data");
            try { Server = new SheetServer.SheetServer(SheetServer.SheetServer.DefaultPort, data); }
            catch (HttpListenerException)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Server = new SheetServer.SheetServer(port, data);
            }
            Environment.SetEnvironmentVariable("FGO_SCRIPT_HOST", Server.Url);
            Environment.SetEnvironmentVariable("FGO_NEWS_SITE", Server.Url);
        }

        static Dictionary<FieldInfo, object> initialStatics;

        protected AppTest()
        {
            Device.Install(typeof(MainActivity).Assembly, DataDir);
            initialStatics ??= AppStatics().ToDictionary(f => f, f => f.GetValue(null));
        }

        static IEnumerable<FieldInfo> AppStatics() => typeof(MainActivity).Assembly.GetTypes()
            .Where(t => !t.Name.Contains('<') && !t.IsGenericTypeDefinition)
            .SelectMany(t => { RuntimeHelpers.RunClassConstructor(t.TypeHandle); return t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); })
            .Where(f => !f.IsLiteral && !f.IsInitOnly);

        protected string Start() => Screen = Device.Start(typeof(MainActivity).Assembly, DataDir);

        protected string Run(string command) => Screen = Device.Run(command);

        protected static int Pref(string file, string key) => Application.Context.GetSharedPreferences(file, 0).GetInt(key, 0);

        public void Dispose()
        {
            foreach (var f in initialStatics) f.Key.SetValue(null, f.Value);
        }
    }
}
