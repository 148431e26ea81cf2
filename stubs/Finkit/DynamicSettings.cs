// Stand-in for the outside shared library's dynamic settings (Finkit.ManicTime.Shared): an immutable set of named values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Finkit.ManicTime.Shared
{
    public sealed class DynamicSettings
    {
        private readonly Dictionary<string, object> values;

        public DynamicSettings()
            : this(new Dictionary<string, object>())
        {
        }

        public DynamicSettings(IDictionary<string, object> values)
        {
            this.values = new Dictionary<string, object>(values);
        }

        public IReadOnlyDictionary<string, object> Values => values;

        /// <summary>Returns new settings with the value set; these settings stay as they are.</summary>
        public DynamicSettings SetValue(string key, object value)
        {
            var result = new DynamicSettings(values);
            result.values[key] = value;
            return result;
        }

        /// <summary>The value under the key converted to T, or T's default when the key is missing.</summary>
        public T GetValue<T>(string key)
        {
            if (!values.TryGetValue(key, out var value) || value == null)
                return default;
            if (value is T typed)
                return typed;
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
