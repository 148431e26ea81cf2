// Stand-in for the outside storage library's object helpers (Shared.Extensions).
using System;
using Newtonsoft.Json.Linq;

namespace Shared.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action on the object and returns the same object.</summary>
        public static T With<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        /// <summary>Copies the object into another type, property by property name; null stays null.</summary>
        public static T To<T>(this object value) => value == null ? default(T) : JObject.FromObject(value).ToObject<T>();
    }
}
