/*
 * Holds a string key paired with a TimeSpan value. Both are set by the constructor and can be
 * changed afterwards through the public setters.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastDurationKeyValuePair
    {
        public string Key { get; set; }
        public TimeSpan Value { get; set; }

        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            Key = key;
            Value = value;
        }
    }
}
