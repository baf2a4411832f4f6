/*
 * Runs the server as a console program: it checks the licence, starts discovery, starts remoting,
 * then loops reading lines until the user types X, and shuts the server down before discovery. Any
 * exception raised outside the discovery start is printed, and the program then waits for Enter
 * before exiting.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using JaldeMex.CCTV.Discovery;
using JaldeMex.CCTV.Server;
using JALRINEX.DraviVexSuite.Server;
namespace JALRINEX.DraviVexSuite.ServerConsole
{
    class Program
    {
        // Constants
        const string CUSTOMER_ID = "00000000-0000-0000-0000-000000000000";

        // Main entry point
        static void Main(string[] args)
        {
            // Make sure the UI culture is correct
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            // Catch exceptions
            try
            {
                // Prove we're licensed
                if (!DraviVexServer.IsLicensed())
                    throw new LicenseException(typeof(Program));

                // Initialise discovery
                try
                {
                    // A discovery failure is logged and shown but is not fatal; startup goes on so
                    // clients can still reach the server by its IP address.
                    RCDiscovery.Initialise();
                }
                catch (Exception x)
                {
                    string msg = "Unable to initialise discovery service.\nThis server will only be contactable directly using its IP address.";
                    RCLog.ERROR("DraviVexServer", "{0}\n{1}", msg, x);
                    Console.WriteLine(msg);
                }

                // Create and start the DraviVex server
                DraviVexServer server = new DraviVexServer();
                server.StartRemoting();

                // Wait for the server to finish
                string s = string.Empty;
                // The banner is reprinted after each line read; the input is uppercased so 'x'
                // also exits, but surrounding spaces prevent a match.
                do
                {
                    Console.WriteLine("************************************************************\n* DraviVex Server Console is running\n* Press 'X' followed by Enter to exit\n************************************************************\n");
                    s = Console.ReadLine();
                }
                while (s.ToUpper() != "X");

                // Shutdown the server
                server.Shutdown();

                // Shutdown Discovery
                RCDiscovery.Shutdown();
            }
            catch (Exception x)
            {
                // Reached on the licence failure and on any startup or shutdown error; the last
                // ReadLine keeps the console open so the message can be read.
                Console.WriteLine("-------------------------------------------");
                Console.WriteLine(x.ToString());
                Console.WriteLine();
                Console.WriteLine("Press Enter to exit");
                Console.WriteLine("-------------------------------------------");
                Console.ReadLine();
            }
        }
    }
}
