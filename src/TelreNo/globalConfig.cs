/*
 * Reads a settings string once, in the static constructor, and caches it with the processor IDs,
 * process ID and application path. The string comes from Util.GetSettedConfigString, or from the
 * appSettings entry named by _CONFIG_KEY when that returns null. It holds semicolon-separated
 * key=value pairs, for example "system=shop;source=x". GetProperty returns null for an absent key,
 * while SystemName indexes the dictionary directly, so the "system" entry must be configured
 * before it is read. GetAbsPath joins a possibly relative path onto a root, walking up one
 * directory of the root for each "..".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Management;
using System.IO;

namespace TelreNo
{
    /// <summary>
    /// SDK全局配置
    /// </summary>
    internal class globalConfig
    {
        private const string _CONFIG_KEY = "telreno";

        private static Dictionary<string, string> _configs;
        private static string _cpuID;
        private static int _processID;
        private static string _appPath;

        static globalConfig()
        {
            //build configs
            string config = Util.GetSettedConfigString();
            if (config == null)
            {
                config = ConfigurationManager.AppSettings[_CONFIG_KEY];
            }
            if (config != null && (config = config.Trim()).Length > 0)
            {
                // RemoveEmptyEntries drops empty segments, so "a=1;;b=2" yields two pairs.
                string[] nconfigs = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (nconfigs.Length > 0)
                {
                    _configs = new Dictionary<string, string>(nconfigs.Length);
                    foreach (string one in nconfigs)
                    {
                        // The split stops at the first '=', so a value may contain '=': "a=b=c"
                        // gives key "a" and value "b=c". "a=" and "=x" each give a single part and
                        // are skipped. A repeated key makes Add throw, which fails the whole type
                        // initializer.
                        string[] oneconfig = one.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (oneconfig.Length == 2 && !string.IsNullOrEmpty(oneconfig[0]))
                            _configs.Add(oneconfig[0], oneconfig[1]);
                    }
                }
            }
            //build cpu identity
            getCpuID();
            // Both identities are fixed when the type is first used; MachineMark and ProcessID
            // never change afterwards.
            getProcessId();
            try
            {
                _appPath = System.Web.HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            }
            catch
            { 
                // Fallback when the HttpRuntime lookup throws or, as under Mono outside ASP.NET,
                // gives null.
                _appPath = AppDomain.CurrentDomain.BaseDirectory; 
            }
        }

        private static void getCpuID()
        {

            StringBuilder sb = new StringBuilder();
            using (ManagementClass mc = new ManagementClass("Win32_Processor"))
            {
                using (ManagementObjectCollection moc = mc.GetInstances())
                foreach (ManagementObject one in moc)
                {
                    // The ProcessorId of every CPU is concatenated without a separator; a processor
                    // that reports none adds nothing. The result is MachineMark, which goes into
                    // ProcessOnly keys.
                    sb.Append(one.Properties["ProcessorId"].Value);
                    one.Dispose();
                }
            }

            _cpuID = sb.ToString();
        }
        private static void getProcessId()
        {
            _processID = System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public static string SystemName
        {
            get
            {
                return _configs["system"];
            }
        }

        /// <summary>
        /// 配置集中管理的源路径
        /// </summary>
        public static string Source
        {
            get
            {
                // Returns the fixed default both when no settings were parsed and when the
                // "source" key is absent.
                if (_configs == null)
                    return "sdksrc.example";
                try
                {
                    return _configs["source"];
                }
                catch (KeyNotFoundException)
                {
                    return "sdksrc.example";
                }
            }
        }

        /// <summary>
        /// 机器唯一识别标识
        /// </summary>
        public static string MachineMark
        {
            get
            {
                return _cpuID;
            }
        }

        public static int ProcessID
        {
            get
            {
                return _processID;
            }
        }

        public static string AppPath
        {
            get
            {
                return _appPath;
            }
        }

        public static string GetProperty(string key)
        {
            string value;
            // Null means either that no settings string was parsed or that the key is missing;
            // callers cannot tell the two apart.
            if (_configs == null || !_configs.TryGetValue(key, out value))
                return null;
            return value;
        }

        /// <summary>
        /// 连接的路径
        /// </summary>
        /// <param name="root">根：使得["",".."]生效的绝对地址</param>
        /// <param name="path">相对root的地址，可以用相对地址["",".."]也可以用绝对地址。当用绝对地址时，不改变这个地址</param>
        /// <returns>返回的地址</returns>
        public static string GetAbsPath(string root, string path)
        {
            // Normalising '/' to '\' lets one split handle both separators.
            path = path.Replace("/", "\\");
            if (!Path.IsPathRooted(path))//不是绝对路径
            {
                string[] paths = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // Each ".." anywhere in the path is counted and removed, and "." segments are
                // dropped. Only the remaining names are rejoined.
                int ups = 0;
                List<string> nPaths = new List<string>();
                foreach (string one in paths)
                {
                    if (one.Trim().Length == 0)
                        continue;
                    if (one == "..")
                        ups++;
                    else if (one == ".")
                        continue;
                    else
                        nPaths.Add(one);
                }
                path = string.Join("\\", nPaths.ToArray());
                if (ups > 0)
                {
                    // A single trailing '\' is trimmed so that it does not count as a directory
                    // level.
                    if (root.EndsWith("\\") && !root.EndsWith("\\\\"))//以"\"结束，但不以"\\"结束
                        root = root.Substring(0, root.Length - 1);//去除末尾的"\"分割符
                    int stop = 0;//边界最小值，包含
                    // Example: for root "C:\app\web\" and path "..\..\x", the root is trimmed to
                    // "C:\app\web". The first '\' met from the end takes ups to 1 and the next
                    // takes it to 0 with stop=2, so root becomes "C:\".
                    for (int i = root.Length - 1; i >= 0; i--)
                    {
                        if (root[i] == '\\')//当遍历到分隔符是cd到父目录了
                        { ups--; }
                        if (ups == 0)//当朝上走得总数等于0时，应停止
                        {
                            stop = i;
                            break;
                        }
                    }
                    // If the root has fewer separators than the number of "..", stop stays 0 and
                    // only the root's first character is kept.
                    root = root.Substring(0, stop + 1);

                }

            }
            // When path is rooted it skips the block above, and Path.Combine returns it unchanged.
            return Path.Combine(root, path);
        }

    }
}
