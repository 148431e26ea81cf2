/*
 * Parses Moves text data into two properties, activity and distance, and always returns true.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = new MovesTextData(textData);

            // These keys are lower-case, unlike the auto-tag and Exchange helpers.
            properties = new Dictionary<string, object>
            {
                {"activity", data.Activity},
                {"distance", data.Distance}
            };

            return true;
        }
    }
}
