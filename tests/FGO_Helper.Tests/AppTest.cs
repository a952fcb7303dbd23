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

        static readonly string SampleData;
        readonly List<SheetServer.SheetServer> ownServers = new List<SheetServer.SheetServer>();

        static AppTest()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "FGO_Helper.slnx"))) root = Path.GetDirectoryName(root);
            SampleData = Path.Combine(root, "stubs", "data");
            try { Server = new SheetServer.SheetServer(SheetServer.SheetServer.DefaultPort, SampleData); }
            catch (HttpListenerException) { Server = new SheetServer.SheetServer(FreePort(), SampleData); }
            Environment.SetEnvironmentVariable("FGO_SCRIPT_HOST", Server.Url);
            Environment.SetEnvironmentVariable("FGO_NEWS_SITE", Server.Url);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Points the app at a server of the test's own, with a copy of the sample data as changed.</summary>
        protected void OwnData(Action<string> change)
        {
            string dir = Path.Combine(DataDir, "served");
            foreach (var file in Directory.GetFiles(SampleData, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(dir, Path.GetRelativePath(SampleData, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            change(dir);
            var server = new SheetServer.SheetServer(FreePort(), dir);
            ownServers.Add(server);
            MyHelperClass.scriptHost = MyHelperClass.newsSite = server.Url;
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

        protected string Start() => Screen = Device.Launch();

        protected string Run(string command) => Screen = Device.Run(command);

        /// <summary>Runs the command and closes the interstitial ad that it brought up, if any.</summary>
        protected string RunClosingAds(string command)
        {
            Run(command);
            return Device.Interstitial != null ? Run("close-ad") : Screen;
        }

        /// <summary>The screen shows the text as of now or as of a minute ago: the clock may have turned meanwhile.</summary>
        protected void AssertShownNowOrAMinuteAgo(Func<int, string> text) => Assert.True(Screen.Contains(text(0)) || Screen.Contains(text(-1)), Screen);

        /// <summary>Opens each "source|address end" of the first row's More Info and checks the address opened.</summary>
        protected void AssertMoreInfo(string list, params string[] links)
        {
            foreach (var link in links)
            {
                RunClosingAds("item " + list + " 0");
                RunClosingAds("button More Info");
                RunClosingAds("button " + link.Split('|')[0]);
                Assert.EndsWith(link.Split('|')[1], LastIntent);
            }
        }

        protected static string LastIntent => Device.Started.Last().Action.Replace("android.intent.action.", "") + " " + Device.Started.Last().Data;

        protected static int Pref(string file, string key) => Application.Context.GetSharedPreferences(file, 0).GetInt(key, 0);

        public void Dispose()
        {
            foreach (var f in initialStatics) f.Key.SetValue(null, f.Value);
            ownServers.ForEach(s => s.Dispose());
        }
    }
}
