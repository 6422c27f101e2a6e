/*
 * Holds the process-wide static state of the web service. At application start it reads file paths
 * from application settings, loads the configuration file, and decrypts the database password.
 * From these it builds the connection string used by every service operation, then loads the
 * Settings row with the billing run parameters. It also owns a single static timer that runs the
 * Rechnungslauf on the configured weekday and time, then re-arms itself after each run.
 */
using Daten;
using Daten.Helpers;
using System;
using System.Linq;

namespace ContainerverwaltungService
{
    public class Global : System.Web.HttpApplication
    {

        static private Configuration.Models.Config Config;
        static private Settings Settings;
        static string _ip;
        static string _database;
        static string _user;
        static string _passw = "";
        public static string _logsFilePath;
        public static string _vorgaengeFilePath;

        /// <summary>
        /// Key passed to TripleDES.Decrypt to turn the DbPassword configuration value into the
        /// database password.
        /// </summary>
        private static string DbEncryptionPassword = "CHANGE_ME_DB_ENCRYPTION_KEY";
        /// <summary>
        /// Built anew on each read from the static fields set in InitWS; with no DbPassword
        /// configured the password part stays empty.
        /// </summary>
        public static string ConnString { get { return "data source=" + _ip + ";initial catalog=" + _database + ";user id=" + _user + ";password=" + _passw + @";MultipleActiveResultSets=True;App=EntityFramework"; } }

        protected void Application_Start(object sender, EventArgs e)
        {
            // InitWS must run first, because TestDBVerbindung connects with ConnString, which
            // needs the fields InitWS sets.
            InitWS();
            TestDBVerbindung();

            // Settings is loaded by TestDBVerbindung; without a Settings row the application fails
            // to start.
            if (Settings == null)
            {
                throw new Exception("Settings für automatische Rechnungslauf wurden nicht gefunden!");
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }



        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
        static System.Timers.Timer _timer;
        static bool _isRLTimerAktiv;
        public static void ScheduleRechnungslauf()
        {
            if (_timer == null)
            {
                try
                {
                    Utils.Logger.LogMessage("Initialisieren Rechnungslauf", _logsFilePath);

                    var now = DateTime.Now;

                    int day = Settings.RechnungslaufTag;
                    // RechnungslaufTag is cast to DayOfWeek, where Sunday is 0 and Monday is 1.
                    var nextDate = GetNextWeekday(DateTime.Today, (DayOfWeek)day);

                    int hour = Settings.RechnungslaufZeit.Hours;
                    int minute = Settings.RechnungslaufZeit.Minutes;

                    DateTime nextRun = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, hour, minute, 0, 0);

                    Utils.Logger.LogMessage("Nächster Rechnungslauf wird am " + nextRun.ToString() + " automatisch ausgeführt", _logsFilePath);

                    double milisecondsTillRun;
                    // Only possible when the target weekday is today and the configured time has
                    // passed. If the last run is at least seven days old, or unknown, the run
                    // starts after one second; otherwise it moves to the same day next week.
                    // Example: Monday 06:30 configured, now Monday 08:00, last run three days ago
                    // gives next Monday 06:30.
                    if (now > nextRun)
                    {
                        if (Settings.RechnungslaufLastRun != null)
                        {
                            if ((now - Settings.RechnungslaufLastRun).Value.TotalDays >= 7)
                            {
                                milisecondsTillRun = 1000;
                            }
                            else
                            {
                                nextRun = nextRun.AddDays(7);
                                milisecondsTillRun = (nextRun - DateTime.Now).TotalMilliseconds;
                            }
                        }
                        else
                        {
                            milisecondsTillRun = 1000;
                        }
                    }
                    else
                    {
                        milisecondsTillRun = (nextRun - DateTime.Now).TotalMilliseconds;
                    }

                    var span = TimeSpan.FromMilliseconds(milisecondsTillRun);
                    string human = String.Format("{0:D2}Tage:{1:D2}Std:{2:D2}Min:{3:D3}Sek",
                        span.Days,
                        span.Hours,
                        span.Minutes,
                        span.Seconds);

                    Utils.Logger.LogMessage("Start Timer - Rechnungslauf wird in " + human + " ausgeführt", _logsFilePath);
                    // System.Timers.Timer repeats by default; timer_Elapsed stops and discards it
                    // after the first tick.
                    _timer = new System.Timers.Timer(milisecondsTillRun);
                    _timer.Elapsed += timer_Elapsed;
                    _timer.Start();
                }
                catch (Exception ex)
                {
                    Utils.Logger.LogMessage("Exception in ScheduleRechnungslauf()", _logsFilePath);
                    Utils.Logger.LogException(ex, _logsFilePath);
                }
            }
        }

        public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
        {
            // The (... + 7) % 7 ensures we end up with a value in the range [0, 6]
            int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
            return start.AddDays(daysToAdd);
        }

        private static void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps the timer from firing again while the billing run is still in
            // progress.
            _timer.Stop();
            Utils.Logger.LogMessage("Starte Rechnungslauf", _logsFilePath);
            RechnungslaufHelper.RunRechnungslauf(ConnString, Settings.RechnungslaufPfad);
            // The run time is kept in the in-memory Settings object, which the next
            // ScheduleRechnungslauf call reads to decide whether a run is due.
            Settings.RechnungslaufLastRun = DateTime.Now;
            _timer.Dispose();
            // Resetting to null is required, because ScheduleRechnungslauf only creates a timer
            // when none exists.
            _timer = null;
            ScheduleRechnungslauf();
        }

        private void InitWS()
        {
            var configFilePath = Properties.Settings.Default.ConfigFilePath;
            _logsFilePath = Properties.Settings.Default.LogFilePath;
            _vorgaengeFilePath = Properties.Settings.Default.VorgaengeFilePath;


            // Without the configuration file there are no database credentials, so startup stops
            // here.
            if (!System.IO.File.Exists(configFilePath))
                throw new Exception("Konfigurationsdatei in Web-Service-Verzeichnis nicht gefunden!" + Environment.NewLine + "Pfad: " + configFilePath);


            Config = Configuration.ConfigurationManager.LoadConfiguration(configFilePath);

            _ip = Config.GetString("DbServer");
            _database = Config.GetString("DbDatabase");
            _user = Config.GetString("DbUser");
            if (!string.IsNullOrEmpty(Config.GetString("DbPassword")))
                _passw = TripleDES.Decrypt(Config.GetString("DbPassword"), DbEncryptionPassword);

        }

        private void TestDBVerbindung()
        {
            using (var entities = new ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = ConnString;
                // This query forces a real connection at startup so a wrong connection string
                // fails early; the customer itself is not used.
                var kunde = entities.Kunde.FirstOrDefault();
                Settings = entities.Settings.FirstOrDefault();
            }
        }
    }
}
