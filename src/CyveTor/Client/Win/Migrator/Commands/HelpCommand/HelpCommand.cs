/*
 * A startup service that prints the usage text for the help and migrate commands to the console.
 * It then reports itself as stopped, so nothing keeps running after the text is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;

namespace CyveTor.Client.Win.Migrator.Commands.HelpCommand
{
    public class HelpCommand : IStartupService
    {
        public const string Name = "help";

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("  help                 Shows this text.");
            Console.WriteLine("  migrate [Name=Value ...]");
            Console.WriteLine("                       Migrates the source database to the new database. Settings:");
            Console.WriteLine("                       LoggingDataDirectory    folder of the source and the migrated database");
            Console.WriteLine("                       TemporaryDataDirectory  folder for the work files");
            Console.WriteLine("                       UserDataDirectory       source database file name in LoggingDataDirectory");
            // Completes at once with Stopped, so StopAsync has no work to undo.
            return Task.FromResult(StartupServiceStartResult.Stopped);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
