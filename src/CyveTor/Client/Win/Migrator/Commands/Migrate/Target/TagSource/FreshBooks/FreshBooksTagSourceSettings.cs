/*
 * Holds the target form of a FreshBooks tag source's settings. FreshBooksHelper.MigrateDocument
 * fills it from the source settings and stores it as an expando on the instance document.
 */
using System;
using Finkit.ManicTime.Shared.TimeSheet;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksTagSourceSettings
    {
        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }

        public FreshBooksProjectDto[] ProjectModelItems { get; set; }

        public DateTime? LastWorkUpdateFrom { get; set; }

        public DateTime? LastWorkUpdateTo { get; set; }

        public bool EnableRounding { get; set; }

        public bool NeverRoundToZero { get; set; }

        public int RoundingPrecisionInMinutes { get; set; }

        public RoundingOption RoundingOption { get; set; }

        public FreshBooksSyncGroupOption GroupByOption { get; set; }

        /// <summary>
        /// These are the per-project daily entry records, each one identified by its Index string.
        /// </summary>
        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents { get; set; }
    }
}
