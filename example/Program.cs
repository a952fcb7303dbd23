// The launcher: starts the stand-in device on the app's launcher activity and hands it the typed
// commands. The data folder keeps the device's files (preferences) between runs, as on a phone.
StandIn.Device.RunConsole(typeof(FGO_Helper.MainActivity).Assembly, args.Length > 0 ? args[0] : "device-data", System.Console.In, System.Console.Out);
