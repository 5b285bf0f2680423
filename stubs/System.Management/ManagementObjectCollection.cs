// Stand-in for WMI's ManagementObjectCollection (see ManagementClass).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The objects that ManagementClass.GetInstances found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
