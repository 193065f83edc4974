using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;

namespace CrystalReportsUpdater.Classes
{
    public class SeriLogging
    {
        /// <summary>
        /// The SeriLog webhook URL
        /// <para>This can be obtained from Microsoft Teams</para>
        /// </summary>
        private readonly string WebhookURL;
        /// <summary>
        /// Establishes to which directory the log file should be directed to
        /// </summary>
        private readonly string ErrorLogDirectory;
        /// <summary>
        /// Establishes the time period over which SeriLog should maintain its local store file logging
        /// </summary>
        private readonly int ErrorLogLifetimeDays;

        /// <summary>
        /// Configure the logger
        /// </summary>
        private static Logger LoggerConfig { get; set; }

        /// <summary>
        /// The Cashpos Debug File name
        /// </summary>
        private string LogFile = @"crystal_report_update_log.txt";
        /// <summary>
        /// Initializes the SeriLogging object
        /// </summary>
        /// <param name="_WebhookURL">The SeriLog webhook URL provided by Teams</param>
        public SeriLogging(string _WebhookURL, string _ErrorLogDirectory = "", int _ErrorLogLifetimeDays = 30)
        {
            //Webhook URL
            string PathToDriver = @"C:\Cashpos\CashPos.exe.config";
            XmlDocument reader = new XmlDocument();
            // A missing or malformed POS config does not stop the logger: DoDbStuff reads it again.
            try
            {
                reader.Load(PathToDriver);
                String Conn = reader.GetElementsByTagName("add").Item(0).Attributes[1].Value;
            }
            catch (Exception) { }
            WebhookURL = _WebhookURL;

            //Error log directory & file
            ErrorLogDirectory = _ErrorLogDirectory;

            //Error log days
            ErrorLogLifetimeDays = _ErrorLogLifetimeDays;

            // Serilog's own internal errors go to LogErr, which writes them only when an error log
            // directory was given.
            Serilog.Debugging.SelfLog.Enable(msg =>{ LogErr(msg); });
        }
        
        public void LogEvent(string Message, Exception Excep, LogEventLevel MessageLogLevel)
        {
            try
            {
                // This sets TLS 1.2 for the whole process, since .NET Framework 4.5.2 does not
                // enable it by default for outgoing HTTPS.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // A local log that cannot be read is sent empty, so the event itself still goes out.
                string Logs = "";
                try
                {
                    Logs = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + LogFile);
                }
                catch (Exception) { }
                
                // The logger is rebuilt on every call because the Teams card title carries this
                // event's level, and the static property is replaced each time. It is disposed after
                // the write, which flushes its sink.
                LoggerConfig = new LoggerConfiguration()
                    .WriteTo.MicrosoftTeams(
                        WebhookURL, 
                        $"{Assembly.GetExecutingAssembly().GetName().Name} ({GetMessageTitle(MessageLogLevel)})"
                    )
                    .CreateLogger();

                LoggerConfig
                    .ForContext("Store", GetStoreName())
                    .ForContext("Date", GetServerTime())
                    .ForContext("App Version", Assembly.GetExecutingAssembly().GetName().Version.ToString())
                    .ForContext("Workstation", Environment.MachineName)
                    .ForContext("Logs", Logs)
                    .Write(MessageLogLevel, Excep, Message);
                LoggerConfig.Dispose();
            }
            catch (Exception) { }
        }
        
        private void LogErr(string Err)
        {
            try
            {
                if (string.IsNullOrEmpty(ErrorLogDirectory)) { return; }

                if (!Directory.Exists(ErrorLogDirectory))
                {
                    Directory.CreateDirectory(ErrorLogDirectory);
                }
                // One file is kept per local day, named by its dd.MM.yyyy date.
                using (StreamWriter w = File.AppendText($@"{ErrorLogDirectory}\SeriLog - {String.Format("{0:dd.MM.yyyy}", DateTime.Now)}.log"))
                {
                    w.WriteLine($"{DateTime.Now.ToLongDateString()}, {DateTime.Now.ToLongTimeString()} | Error: {Err}");
                    w.WriteLine("------------------------------------------------------");
                }

                // A failed delete stops the pruning but leaves the entry already written.
                try
                {
                    // Pruning runs after every self-log write and covers every file in the
                    // directory. Days is truncated, so with 30 a file written 30 days and 1 hour
                    // ago is deleted, while one written 29 days and 23 hours ago is kept. With 0,
                    // even the file just written is deleted.
                    foreach (string file in Directory.GetFiles(ErrorLogDirectory))
                    {
                        if ((DateTime.Now - File.GetLastWriteTime(file)).Days >= ErrorLogLifetimeDays)
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gets the store name from the CashPos database
        /// </summary>
        /// <returns>The store name</returns>
        private string GetStoreName()
        {
            string result = "na";
            string sql_result = DoDbStuff("SELECT Trading_Entitiy_Name FROM Store_Detail");
            if (sql_result != string.Empty)
            {
                result = sql_result;
            }
            return result;
        }
        /// <summary>
        /// Gets the SQL server time
        /// </summary>
        /// <returns>The SQL time</returns>
        private string GetServerTime()
        {
            // When the query fails, the local machine time in the current culture format is used
            // instead.
            string result = DateTime.Now.ToString();
            string sql_result = DoDbStuff("SELECT GETDATE()");
            if (sql_result != string.Empty)
            {
                result = sql_result;
            }
            return result;

        }
        /// <summary>
        /// Performs various sql actions to get data
        /// </summary>
        /// <param name="sql">The sql to run</param>
        /// <returns>The result</returns>
        private string DoDbStuff(string sql)
        {
            try
            {
                string PathToDriver = @"C:\Cashpos\CashPos.exe.config";
                XmlDocument reader = new XmlDocument();
                reader.Load(PathToDriver);
                // The connection string is the second attribute of the first "add" element in the
                // POS config.
                String Conn = reader.GetElementsByTagName("add").Item(0).Attributes[1].Value;
                String sqlQuery = string.Empty;

                // This strips the Entity Framework wrapper to leave a plain SqlClient connection
                // string. Text that does not match exactly passes through unchanged.
                SqlConnection myConnection = new SqlConnection(
                    Conn.Replace(@"metadata=res://*/PosEntities.csdl|res://*/PosEntities.ssdl|res://*/PosEntities.msl;provider=System.Data.SqlClient;provider connection string=""", "")
                        .Replace(@"MultipleActiveResultSets=True;;App=EntityFramework""", "")
                );

                myConnection.Open();
                SqlCommand myCommand = new SqlCommand(sql, myConnection);
                SqlDataReader myReader = myCommand.ExecuteReader();

                // Only the first column of the last row is kept. No rows or a database null give
                // an empty string, which callers treat as failure.
                while (myReader.Read())
                {
                    sqlQuery = myReader.GetValue(0).ToString();
                }
                myReader.Close();
                myCommand.Dispose();
                myConnection.Close();
                return sqlQuery;
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// Gets the message title
        /// </summary>
        /// <param name="MessageLogLevel">The log level type</param>
        /// <returns>The title</returns>
        private string GetMessageTitle(LogEventLevel MessageLogLevel)
        {
            // Level values outside the listed cases give "na".
            string result = "na";
            switch (MessageLogLevel)
            {
                case LogEventLevel.Verbose:
                    result = "Verbose";
                    break;
                case LogEventLevel.Debug:
                    result = "Debug";
                    break;
                case LogEventLevel.Information:
                    result = "Information";
                    break;
                case LogEventLevel.Warning:
                    result = "Warning";
                    break;
                case LogEventLevel.Error:
                    result = "Error";
                    break;
                case LogEventLevel.Fatal:
                    result = "Fatal";
                    break;
            }
            return result;
        }
    }
}
