// Stand-in for WMI's ManagementClass: Mono has no WMI. It answers the class Win32_Processor
// from /proc/cpuinfo and nothing else.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// A WMI class; GetInstances lists one processor per physical id of /proc/cpuinfo.
    /// </summary>
    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string className)
        {
            _className = className;
        }

        /// <summary>
        /// One object per physical processor, its ProcessorId made from the vendor, family,
        /// model and stepping of that processor.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            if (_className != "Win32_Processor")
                throw new NotSupportedException(_className);
            var processors = new SortedDictionary<string, Dictionary<string, string>>();
            var fields = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines("/proc/cpuinfo").Concat(new[] { "" }))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    continue;
                }
                if (fields.Count == 0)
                    continue;
                string physicalId;
                fields.TryGetValue("physical id", out physicalId);
                if (!processors.ContainsKey(physicalId ?? "0"))
                    processors.Add(physicalId ?? "0", fields);
                fields = new Dictionary<string, string>();
            }
            var objects = new List<ManagementObject>();
            foreach (var one in processors.Values)
            {
                string id = string.Format("{0}{1:X2}{2:X2}{3:X2}", field(one, "vendor_id"), number(one, "cpu family"), number(one, "model"), number(one, "stepping"));
                objects.Add(new ManagementObject(id));
            }
            return new ManagementObjectCollection(objects);
        }

        private static string field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value.Replace(" ", "") : "";
        }

        private static int number(Dictionary<string, string> fields, string name)
        {
            int value;
            int.TryParse(field(fields, name), out value);
            return value;
        }

        public void Dispose()
        {
        }
    }
}
