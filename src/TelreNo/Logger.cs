/*
 * Static logging front end over log4net. The static constructor builds the configuration once from
 * an embedded XML resource, pointing its file appender at the configured output directory, and
 * every method writes through the single logger it obtains. When no output path is configured the
 * logger stays null and every call does nothing, including the warning push. Warn, Error and Fatal
 * also forward the message, with a level prefix, to Warn.SetWarn when a domain is given, and the
 * one-argument forms use the shared WarnDomain as that domain.
 */
using System;
using log4net;
using System.Xml;
using System.IO;
using System.Reflection;
using Veldelix.API.Basic;

namespace TelreNo
{
    /// <summary>
    /// 日志工具
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// 日志输出路径，配置项
        /// </summary>
        private const string _C_KEY_OUTPUTPATH = "log-out";
        private static readonly ILog _logger = null;

        static Logger()
        {
            string logPath = globalConfig.GetProperty(_C_KEY_OUTPUTPATH);
            if (string.IsNullOrEmpty(logPath))
                return;
            logPath = globalConfig.GetAbsPath(globalConfig.AppPath, logPath);

            string cfg = null;
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("TelreNo.log4net.config"))
            using (StreamReader reader = new StreamReader(s))
            {
                cfg = reader.ReadToEnd();
                reader.Close();
                s.Close();
            }
            
            
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(cfg);
            // The value is used as a directory prefix, so a resolved path of "D:\logs" becomes
            // "D:\logs\".
            if (!logPath.EndsWith(@"\"))
                logPath += @"\";
            // Only the first appender file attribute in document order is replaced.
            xml.SelectSingleNode(@"//appender/file/@value").InnerText = logPath;
            log4net.Config.XmlConfigurator.Configure(xml.DocumentElement);

            _logger = LogManager.GetLogger("lanrirexStdLogger");
        }
		/// <summary>
		/// 警告域
		/// </summary>
		public static string WarnDomain
		{
			get;
			set;
		}
        /// <summary>
        /// Debug and Info only write to the log; they never push a warning.
        /// </summary>
        public static void Debug(string message)
        {
            if (_logger != null)
                _logger.Debug(message);
        }
        public static void Info(string message)
        {
            if (_logger != null)
                _logger.Info(message);
        }
        public static void Warn(string message)
        {
            Warn(WarnDomain,message);
        }
		/// <summary>
		/// The push to Warn.SetWarn runs on the calling thread after the log write, so a message of
		/// "disk full" goes out as "Warn:disk full".
		/// </summary>
		public static void Warn(string domain, string message)
		{
			if (_logger != null)
			{
				_logger.Warn(message);

				if (domain != null && domain != "")
				{
					Veldelix.API.Basic.Warn.SetWarn(domain, new Exception(string.Format("Warn:{0}", message)));
				}
			}
		}
        public static void Error(string message)
        {
            Error(WarnDomain,message);
        }
		public static void Error(string domain, string message)
		{
			if (_logger != null)
			{
				_logger.Error(message);

				if (domain != null && domain != "")
				{
					Veldelix.API.Basic.Warn.SetWarn(domain, new Exception(string.Format("Error:{0}", message)));
				}
			}
		}
        public static void Fatal(string message)
        {
            Fatal(WarnDomain, message);
        }
		public static void Fatal(string domain, string message)
		{
			if (_logger != null)
			{
				_logger.Fatal(message);

				if (domain != null && domain != "")
				{
					Veldelix.API.Basic.Warn.SetWarn(domain, new Exception(string.Format("Fatal:{0}", message)));
				}
			}
		}
    }
}
