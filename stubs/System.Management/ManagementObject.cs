// Stand-in for WMI (System.Management) off Windows: one WMI instance and its properties.
namespace System.Management
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One instance of a WMI class, with its properties.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        internal object this[string name]
        {
            set { _properties[name] = value; }
        }

        /// <summary>
        /// The properties of the instance.
        /// </summary>
        public IEnumerable<PropertyData> Properties
        {
            get { return _properties.Select(pair => new PropertyData(pair.Key, pair.Value)).ToList(); }
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value.</returns>
        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }

    /// <summary>
    /// A property of a WMI instance.
    /// </summary>
    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Value of the property.
        /// </summary>
        public object Value { get; private set; }
    }

    /// <summary>
    /// The instances a query or a class gives.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>
    {
    }
}
