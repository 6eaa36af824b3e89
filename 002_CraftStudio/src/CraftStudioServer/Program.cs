/*
 * Runs the server from the command line. Main parses options, creates and starts a Server, then
 * calls Tick in a loop with a 1 ms sleep until the server stops running or Escape is pressed. A
 * setup error prints its reason, waits for a key and returns before the loop starts. Shutdown goes
 * through DoExit, which can be reached from the end of Main, a Ctrl+C or a domain unload. A flag
 * lets only the first of these shut down and save projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using Mono.Options;
using CraftStudioCommon;

namespace CraftStudioServer
{
    static class Program
    {
        /// <summary>
        /// Set by the first DoExit call, so calls from the other exit paths do nothing.
        /// </summary>
        static bool HasExited = false;
        static bool SaveAllRequested = false;

        static Server Server;

        static void Main(string[] args)
        {
            // Prepare console for Unicode characters
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Console.InputEncoding = System.Text.Encoding.UTF8;

            // Get version
            string strAssemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            // Output header
            Console.WriteLine(DateTime.Now + " - CraftStudio Server v" + strAssemblyVersion + " starting...");

            // Load System.Drawing manually for some reason. Would crash on save screenshot if we didn't do this.
            Bitmap preloadsystemdrawing = new Bitmap(1, 1);
            preloadsystemdrawing.Dispose();

            // Read arguments
            string strManagerKey = null;
            List<string> lAdministrators = new List<string>();
            bool bEnableClientAuth = true;
            // Stays 4 unless the streaming-queue option overrides it, and is passed straight to
            // the Server constructor.
            int iStreamingMaxUnackedMessages = 4;
            int iPort = Network.Port;
            string strMasterHost = "master-server.example";

            // Options ending in '=' take a value. int.Parse throws on a non-numeric port or queue
            // size, and this happens outside any try block. Admins are split on commas with empty
            // entries dropped, so 'a,,b' yields two names.
            OptionSet opt = new OptionSet()
                .Add("manager-key=", v => strManagerKey = v)
                .Add("admins=", v => lAdministrators = v.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                .Add("disable-auth", v => bEnableClientAuth = (v == null))
                .Add("streaming-queue=", v => iStreamingMaxUnackedMessages = int.Parse(v))
                .Add("p|port=", v => iPort = int.Parse(v))
                .Add("master=", v => strMasterHost = v);

            // Get additional arguments for interface
            List<string> extra = opt.Parse(args);

            // Output warnings if needed
            if (lAdministrators.Count == 0)
            {
                Console.WriteLine("NOTE: No administrator defined. Run server with /admins=username1,username2,username3 to specify who can add or remove projects from the server");
            }

            // With no manager key, the Escape key ends the loop. A key that is given must be
            // exactly 32 characters, or the program exits before creating the server.
            if (strManagerKey == null)
            {
                Console.WriteLine("WARNING: To stop the server gracefully, use the Escape key. Do not close the window directly or you might loose some work!");
                Console.WriteLine("");
            }
            else if (strManagerKey.Length != 32)
            {
                Console.WriteLine("ERROR: The manager key should be a random string of 32 characters.");
                return;
            }

            // Create server
            try
            {
                Server = new Server(
                    (extra.Count > 0) ? IPAddress.Parse(extra[0]) : null,
                    iPort,
                    lAdministrators,
                    bEnableClientAuth,
                    iStreamingMaxUnackedMessages,
                    strManagerKey,
                    strMasterHost);
            }
            catch (Exception e)
            {
                Console.WriteLine(DateTime.Now + " - Could not initialize server. Reason: " + e.Message);

                // ReadKey keeps the message visible until a key is pressed. It can throw when no
                // console input is available, so that failure is ignored.
                try { Console.ReadKey(true); }
                catch { }
                
                return;
            }

            // Start server
            try
            {
                Server.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(DateTime.Now + " - Could not start server. Reason: " + e.Message);
                Console.WriteLine("If you're not connected to the Internet, you can pass /disable-auth to start an offline server");

                try { Console.ReadKey(true); }
                catch { }

                return;
            }

            // Subscribe to exit events
            AppDomain.CurrentDomain.DomainUnload += delegate(object o, EventArgs e)
            {
                DoExit();
            };

            try
            {
                // Setting this to false lets Ctrl+C raise CancelKeyPress. Console calls can throw
                // without a real console, which is why the whole block's failure is ignored.
                Console.TreatControlCAsInput = false;

                Console.CancelKeyPress += delegate(object o, ConsoleCancelEventArgs e)
                {
                    DoExit();
                };
            }
            catch { }

            // Finished starting
            Console.WriteLine(DateTime.Now + " - CraftStudio Server v" + strAssemblyVersion + " started on " + Server.Configuration.LocalAddress + ":" + Server.Port);

            if (!Server.EnableClientAuthentication)
            {
                Console.WriteLine("");
                Console.WriteLine("WARNING: client authentication is disabled. Please note that while this is useful for LAN-only servers, it is highly discouraged for servers connected to the Internet.");
                Console.WriteLine("");
            }

            // Keep going until it stops
            do
            {
                // Run tick
                Server.Tick();

                // Avoid using 95% CPU which could affect other applications using the server machine's CPU
                Thread.Sleep(1);

                // Check for exit request
                if (strManagerKey == null)
                {
                    if (Console.KeyAvailable)
                    {
                        if(Console.ReadKey(true).Key == ConsoleKey.Escape)
                        {
                            break;
                        }
                    }
                    if (SaveAllRequested)
                    {
                        Server.SaveAllProjects();
                        SaveAllRequested = false;
                    }
                }
            }
            while (Server.Status == Lidgren.Network.NetPeerStatus.Running);

            // Reached after Escape or when the server stops running. HasExited keeps a later
            // Ctrl+C or unload from repeating the shutdown.
            DoExit();            
        }

        /// <summary>
        /// Synchronized lets only one thread run this at a time, so the HasExited check and set act
        /// as a once-only guard across concurrent exit handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void DoExit()
        {
            if (!HasExited)
            {
                HasExited = true;

                Console.WriteLine(DateTime.Now + " - Server shutting down");

                Server.Shutdown("Server shutting down");
				
                Server.SaveAllProjects();

                // Pauses one second before returning to the caller, which may be the end of Main
                // or an exit handler.
                Thread.Sleep(1000);
            }
        }
    }
}
