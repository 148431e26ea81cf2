/*
 * Registers the migrator's services with an Autofac container: controller, settings snapshot, a
 * SQLite document database, the target databases, a shared progress report and the migration
 * service. Types registered without a lifetime get a new instance on each resolve.
 */
using Autofac;
using Finkit.ManicTime.Shared.AppSettings;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timesheets;

namespace CyveTor.Client.Win.Migrator
{
    public class MigratorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationController>();

            // The snapshot is taken from GlobalAppSettings when it is resolved, so each consumer
            // gets the values current at that moment.
            builder.Register<IGlobalAppSettingsSnapshot>(c => c.Resolve<GlobalAppSettings>().ToSnapshot());
            // The cast makes the container offer this SQLite implementation as SqlDocumentDatabase
            // rather than under its concrete type.
            builder.Register(c =>
                (SqlDocumentDatabase)new SqliteDocumentDatabase(
                    c.Resolve<SqliteDocumentDatabaseProvider>(),
                    c.Resolve<SqliteSequence>()));
            
            builder.RegisterType<TargetCoreDatabase>();
            builder.RegisterType<TagSourceInstanceDatabase>();
            builder.RegisterType<LastActiveTagDatabase>();
            builder.RegisterType<StatisticsDatabase>();
            builder.RegisterType<TimesheetDatabase>();
            builder.RegisterType<SettingsDatabase>();
            builder.RegisterType<QuickBooksSettingsDatabase>();
            // A single instance is shared by every consumer, so all migration steps report into
            // the same object.
            builder.RegisterType<ProgressReport>().SingleInstance();
            
            builder.RegisterType<RecentSearchesDatabase>();

            // Only IMigrationService maps to this type here.
            builder
                .RegisterType<MigrationService>()
                .As<IMigrationService>();

            builder.RegisterType<TagCombinationListDatabase>();
        }
    }
}
