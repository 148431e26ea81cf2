/*
 * Holds a name, a time, and the tag's parts joined into one string.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public class TagShortcut
    {
        public string Name { get; set; }
        public DateTime Time { get; set; }
        public string TagParts { get; set; }
    }
}
