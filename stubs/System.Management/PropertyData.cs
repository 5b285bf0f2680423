// Stand-in for WMI's PropertyData (see ManagementClass).
namespace System.Management
{
    /// <summary>
    /// The value of one property of a ManagementObject.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
