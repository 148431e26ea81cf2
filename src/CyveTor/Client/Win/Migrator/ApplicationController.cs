/*
 * Maps the parsed command name to startup services, runs them, and turns the outcome into a
 * process exit code. The help command adds only HelpCommand, while "migrate" adds the
 * configuration migration service and then the migration service. After StartAsync returns or
 * throws, the controller is always asked to stop. Any exception from that stop is logged instead
 * of thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.HelpCommand;
using CyveTor.Client.Win.Migrator.Commands.Migrate;

namespace CyveTor.Client.Win.Migrator
{
    public class ApplicationController
    {
        private readonly StartupServiceController _startupServiceController;
        private readonly CommandLineParserResult _commandLineParserResult;
        private readonly IStartupServiceRegistry _startupServiceRegistry;

        private const string MigrateCommandName = "migrate";

        public ApplicationController(
            StartupServiceController startupServiceController,
            CommandLineParserResult commandLineParserResult,
            IStartupServiceRegistry startupServiceRegistry)
        {
            _startupServiceController = startupServiceController;
            _commandLineParserResult = commandLineParserResult;
            _startupServiceRegistry = startupServiceRegistry;
        }

        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            // Any other selected name is rejected before any startup service is registered or
            // started.
            if (_commandLineParserResult.SelectedCommandName == HelpCommand.Name)
            {
                _startupServiceRegistry.Add<HelpCommand>();
            }
            else if (_commandLineParserResult.SelectedCommandName == MigrateCommandName)
            {
                _startupServiceRegistry.Add<MigrateConfigurationStartupService>();
                _startupServiceRegistry.Add<MigrationStartupService>();
            }
            else
            {
                Logger.Log($"Unknown command: {_commandLineParserResult.SelectedCommandName}");
                return 1;
            }

            try
            {
                StartupServiceStartResult startupServicesStartResult =
                    await _startupServiceController.StartAsync(cancellationToken).ConfigureAwait(false);

                // Exit code 0 comes only from a Stopped result. Every other
                // StartupServiceStartResult gives 1, the same code as an unknown command.
                return startupServicesStartResult == StartupServiceStartResult.Stopped ? 0 : 1;
            }
            finally
            {
                try
                {
                    // This sits in finally, so stopping also runs when StartAsync throws or is
                    // cancelled. StopAsync gets a ten-second TimeSpan and the same token.
                    await _startupServiceController.StopAsync(new TimeSpan(0, 0, 10), cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Swallowing the stop failure keeps it from replacing the return value or the
                    // exception from StartAsync.
                    Logger.Log(ex);
                }
            }
        }
    }
}
