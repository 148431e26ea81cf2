// Stand-in for the outside shared library's JSON helpers (Finkit.ManicTime.Shared), through Newtonsoft JSON.
using Newtonsoft.Json;

namespace Finkit.ManicTime.Shared
{
    public static class JsonExtensions
    {
        public static string SerializeToJsonString(this object value) => JsonConvert.SerializeObject(value);
    }
}
