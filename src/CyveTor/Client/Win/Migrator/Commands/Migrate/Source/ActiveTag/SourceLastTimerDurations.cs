using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The last timer durations by name, in the order they were stored.
    /// </summary>
    public class SourceLastTimerDurations
    {
        public Dictionary<string, TimeSpan> Durations { get; set; }
    }
}
