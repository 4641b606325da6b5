/*
 * Holds notification values under string keys in a dictionary that is only created on the first
 * write. Set builds an instance from alternating key and value arguments, Add and the indexer fill
 * it, and GetValue reads it back with a type check, giving the type's default when a key is
 * missing or the value has another type.
 */
using System;
using System.Collections.Generic;

namespace EVDENIX.Unity
{
    /// <summary>
    /// Class that hold notification params
    /// </summary>
    public class NotificationParameter
    {
        private Dictionary<string, object> _data;

        public void Add(string p_key, object p_value)
        {
            if (_data == null)
            {
                _data = new Dictionary<string, object>();
            }
            // A duplicate key throws here, while the indexer setter overwrites instead.
            _data.Add(p_key, p_value);
        }

        public T GetValue<T>(string p_key)
        {
            if (_data != null && _data.ContainsKey(p_key))
            {
                var value = _data[p_key];
                // A null or differently typed value falls through to default, so an int stored as
                // 5 read with GetValue<long> returns 0.
                if (value is T)
                {
                    return (T)value;
                }
            }
            return default(T);
        }

        public object this[string p_key] {
            get
            {
                return GetValue<object>(p_key);

            }
            set
            {
                if (_data == null)
                {
                    _data = new Dictionary<string, object>();
                }
                _data[p_key] = value;
            }
        }

        /// <summary>
        /// Set named parameters.
        /// </summary>
        /// <param name="p_parameters">must be like: 'key' then 'value' etc</param>
        public static NotificationParameter Set(params object[] p_parameters)
        {
            if (p_parameters.Length % 2 != 0)
            {
                throw new ArgumentException("The 'parameters' array must have an even number of items");
            }

            var param = new NotificationParameter();

            // Set("id", 3, "name", "x") reads keys at 0 and 2 and values at 1 and 3, giving two
            // entries.
            for (int i = 0; i < p_parameters.Length; i += 2)
            {
                if (p_parameters[i] as string == null)
                {
                    throw new ArgumentException("Parameters at even index must be of type " + typeof(string).FullName);
                }
                param.Add(p_parameters[i] as string, p_parameters[i + 1]);
            }

            return param;
        }
    }

}
