/*
 * Hosts the admin settings service and the uninstall service on their named pipes and pushes
 * events over the WebSocket server until the process is told to stop. Both hosts share one
 * AdminUserSettings, so the uninstall call checks tokens handed out by the admin pipe and clears
 * the same file. Everything is opened in turn, the main thread then blocks on the signals, and
 * afterwards both hosts close and the WebSocket stops.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Mono.Unix;
using Mono.Unix.Native;
using SbaServiceCore;
using SbaServiceCore.AdminSettings;
using SbaServiceCore.WebSocket;

namespace SbaService
{
    /// <summary>
    /// Serves the admin settings and the uninstall on their named pipes and runs the event
    /// WebSocket until Ctrl+C or SIGTERM.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            // Tokens from this factory expire 30 minutes after they are issued, and expiry events
            // go out through the shared WebSocket instance.
            var adminUserSettings = new AdminUserSettings(
                new FileHandler("AdminSettings.json"), new LoginTokenFactory(TimeSpan.FromMinutes(30)), EventWebSocket.Instance);
            var adminHost = new ServiceHost(adminUserSettings);
            adminHost.AddServiceEndpoint(typeof(IAdminUserSettings), AdminUserSettingsPipeConsts.GetBinding(), AdminUserSettingsPipeConsts.Address);
            var uninstallHost = new ServiceHost(new UninstallUnconfigure(adminUserSettings));
            uninstallHost.AddServiceEndpoint(typeof(IUninstallUnconfigure), UninstallUnconfigureConsts.GetBinding(), UninstallUnconfigureConsts.Address);

            adminHost.Open();
            uninstallHost.Open();
            EventWebSocket.StartWebSocketServer();
            Console.WriteLine("Service running, Ctrl+C or SIGTERM stops it");

            // Blocks the main thread until either SIGINT (Ctrl+C) or SIGTERM arrives.
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

            adminHost.Close();
            uninstallHost.Close();
            EventWebSocket.StopWebSocketServer();
            Console.WriteLine("Service stopped");
        }
    }
}
