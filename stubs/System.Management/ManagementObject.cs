// Stand-in for WMI's ManagementObject (see ManagementClass): a processor with its ProcessorId.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// One processor; Properties["ProcessorId"].Value is its identifier.
    /// </summary>
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>();

        internal ManagementObject(string processorId)
        {
            _properties["ProcessorId"] = new PropertyData(processorId);
        }

        public Dictionary<string, PropertyData> Properties
        {
            get { return _properties; }
        }

        public void Dispose()
        {
        }
    }
}
