using Atom.Core.Diagnostics;
using Atom.Core.IO;
using Atom.Core.Networking;
using Atom.Core.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Atom.Core
{
    /// <summary>
    /// This class represents the top level of the server.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Gets whether the server is running or not.
        /// </summary>
        public bool IsRunning { get; set; }
        /// <summary>
        /// Gets the ODBC connection, if the server configuration specifies one.
        /// </summary>
        public System.Data.Odbc.OdbcConnection ODBCConnection { get; set; }
        /// <summary>
        /// Gets the server configuration.
        /// </summary>
        public ConfigurationFile Config { get; set; }
        /// <summary>
        /// Gets the start timer.
        /// </summary>
        readonly Stopwatch StartTimer;
        /// <summary>
        /// Gets whether the server is handling an exception.
        /// </summary>
        bool IsHandlingException;
        /// <summary>
        /// Gets or sets engines.
        /// </summary>
        IEnumerable<IEngine> Engines;
        /// <summary>
        /// Gets or sets the configuration file name where is located at the low-level directory.
        /// </summary>
        readonly string ConfigFileName = string.Format("{0}.ini", AtomAssembly.Name);
        /// <summary>
        /// Gets or sets the exception lock.
        /// </summary>
        readonly object ExceptionLock = new object();
        /// <summary>
        /// Gets whether the ODBC connection is connected or not.
        /// </summary>
        public bool IsODBCConnected { get => ODBCConnection.State == System.Data.ConnectionState.Open; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Server"/> class.
        /// </summary>
        public Server()
        {
            this.StartTimer = new Stopwatch(); 
        }
        /// <summary>
        /// Starts the server.
        /// </summary>
        public void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += ReportCrash;

            Console.Title = string.Format("{0} v{1} {2}", AtomAssembly.Name, AtomAssembly.Version, Debugger.IsAttached ? " (Debugging)" : "");

            this.IsRunning = true;

            this.Config = new ConfigurationFile(AppDomain.CurrentDomain.BaseDirectory + ConfigFileName);


            this.Engines = new Collections.List<IEngine>();

            this.StartTimer.Start();

            if (!Environment.Is64BitProcess)
            {
                Log.PerformanceWarning("The process is currently not in 64-bit mode. Performance issues may occur. Press any key to continue with initialization.");
                Console.ReadKey();
            }

            if (!System.Runtime.GCSettings.IsServerGC)
            {
                Log.Warning("GC is not configured to server mode");
            }

            Log.Info(string.Format("GC latency mode is set to '{0}'", System.Runtime.GCSettings.LatencyMode));

            Log.Info("Launching the server");

            Log.Info(string.Format("Local Time: {0}", DateTime.Now));

            Log.Info(string.Format("System Time: (UTC): {0}", DateTime.UtcNow));

            Log.Info("Loading configuration");

            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + this.ConfigFileName))
            {
                Log.CriticalError(string.Format("Could not find the file '{0}'. Press any key to stop the server.", this.ConfigFileName));
                Console.ReadKey();

                Stop();
                return;
            }

            Log.Info(string.Format("Loaded server configuration '{0}'", this.ConfigFileName));

            Log.Info("Connect to the database");

            this.ConnectToDatabase();

            Log.Info("Loading message handlers");

            Networking.Messages.MessageHandlerLoader.LoadHandlers();

            this.PerformStartActions();

            this.StartEngines();

            this.StartMainLoop();

            this.StartTimer.Stop();
            Log.Info(string.Format("Start time: ({0})ms", StartTimer.ElapsedMilliseconds));
        }
        /// <summary>
        /// Connects to the database.
        /// </summary>
        private void ConnectToDatabase()
        {
            this.ODBCConnection = new System.Data.Odbc.OdbcConnection(this.Config.GetString("ODBC", "ConnectionString"));

            try
            {
                this.ODBCConnection.Open();

                System.Data.Odbc.OdbcCommand query = this.ODBCConnection.CreateCommand();
                query.CommandText = this.Config.GetString("ODBC", "StartupCommand");
                query.ExecuteNonQuery();

                Log.Info(string.Format("Connected to the database '{0}'", ODBCConnection.DataSource));
            }
            catch (Exception ex)
            {
                Log.Warning(string.Format("Database connection attempt failed: {0}", ex.Message));
                Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop(Exception exception = null)
        {
            if (exception != null)
            {
                Log.CriticalError("CrashLog", string.Format("{0}", exception), false);
                Log.CriticalError("The server has crashed. Check the crash log.");
            }



            // Disconnect the players.
            Networking.Client.ActiveClients.ToList().ForEach(x => x.Disconnect());

            // Shut down the socket listeners.
            Listener.ActiveListeners.ToList().ForEach(x => x.Shutdown());







            this.PerformStopActions();

            Log.Warning("The server is now offline. Press ESC to exit.");

            while (!Console.KeyAvailable || Console.ReadKey(true).Key != ConsoleKey.Escape) ;

            // Set terminate states
            IsRunning = false;

            Environment.Exit(0);
        }
        /// <summary>
        /// Starts the engines.
        /// </summary>
        private void StartEngines()
        {
            lock (Engines)
            {
                Engines = (from type in Assembly.GetEntryAssembly().GetTypes()
                          where type.GetInterfaces().Contains(typeof(IEngine)) && type.GetConstructor(Type.EmptyTypes) != null
                          select Activator.CreateInstance(type) as IEngine).ToList();
            }
        }
        /// <summary>
        /// Starts the main loop.
        /// </summary>
        private void StartMainLoop()
        {
            new Thread(() =>
            {
                while (IsRunning)
                {
                    long now = SystemTime.Milliseconds();

                    lock (Engines)
                    {
                        foreach (IEngine engine in Engines)
                        {
                            engine.Main(now);
                        }
                    }

                    this.Main(now);

                    Thread.Sleep(10);
                }
            }).Start();
        }
        /// <summary>
        /// Performs certain actions when the server starts.
        /// </summary>
        protected virtual void PerformStartActions() { }
        /// <summary>
        /// Performs certain actions when the server stops.
        /// </summary>
        protected virtual void PerformStopActions() { }
        /// <summary>
        /// Handles the main loop of the server.
        /// </summary>
        /// <param name="now">Gets the time in milliseconds.</param>
        protected virtual void Main(long now) { }
        /// <summary>
        /// Handles a crash.
        /// </summary>
        private void ReportCrash(object sender, UnhandledExceptionEventArgs e)
        {
            lock (ExceptionLock)
            {
                if (IsHandlingException) return;
                IsHandlingException = true;
            }

            Stop((Exception)e.ExceptionObject);
        }
    }
}
