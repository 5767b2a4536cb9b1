/*
 * A saved key-value bag. Values are stored as objects under string names and read back by type; a
 * missing key, or a value of another type, gives the type's default.
 */
using System.Collections.Generic;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class SaveableProperties
    {
        [SaveableField(1)] private readonly Dictionary<string, object> _dictProperties = new Dictionary<string, object>();

        public void SetProperty(string propertyName, object value)
        {
            if (!_dictProperties.ContainsKey(propertyName))
            {
                _dictProperties.Add(propertyName, value);
            }
            else
            {
                _dictProperties[propertyName] = value;
            }
        }

        /// <summary>
        /// For example, a stored int read with GetValue&lt;string&gt; returns null, and read with
        /// GetValue&lt;int&gt; returns the number. A missing key read as int returns 0, which looks
        /// the same as a stored 0.
        /// </summary>
        public U? GetValue<U>(string propertyName)
        {
            if (_dictProperties.ContainsKey(propertyName))
            {
                var value = _dictProperties[propertyName];
                if (value is U res)
                {
                    return res;
                }
            }
            return default(U);
        }
        public void RemoveProperty(string propertyName) 
        {
            if(_dictProperties.ContainsKey(propertyName))
            {
                _dictProperties.Remove(propertyName);
            }
        }
    }
}
