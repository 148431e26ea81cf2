// Stand-in for the outside shared library's conversions between typed settings and expando objects
// (Finkit.ManicTime.Shared), through Newtonsoft JSON.
using System;
using System.Dynamic;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Shared
{
    public static class ExpandoObjectExtensions
    {
        public static object ConvertTo(this ExpandoObject value, Type type)
        {
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), type);
        }

        public static ExpandoObject GetExpandoObject(this object value)
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.SerializeObject(value));
        }
    }
}
