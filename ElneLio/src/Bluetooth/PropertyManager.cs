using System;
using System.Management;

namespace ElneLio.Bluetooth
{
    public static class PropertyManager
    {
        /// <summary>
        /// Returns the value of the given property.
        /// </summary>
        public static string GetPropertyValue(string propertyName, PropertyDataCollection properties)
        {
            // Returns null for an empty collection or a null value, and joins string arrays with
            // ";". Any exception, e.g. an unknown property name, returns null, the same as a
            // missing value.
            try
            {
                if (properties == null || properties.Count == 0)
                {
                    return null;
                }

                var property = properties[propertyName];
                if (property.Value == null)
                {
                    return null;
                }

                if (property.IsArray && property.Value is string[])
                {
                    var arr = (string[])property.Value;
                    return string.Join(";" , arr);  
                }

                return property.Value.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
