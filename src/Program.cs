/*
 * Console entry point that builds the dependency container from command-line settings, runs the
 * migration and blocks until it ends. Ctrl+C becomes cooperative cancellation instead of ending
 * the process, and one shared Windows library is loaded from a plugins folder on demand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;

internal class Program
{
	/// <summary>
	/// Started in the static constructor, so it times from type initialization; only the cancel
	/// path prints it.
	/// </summary>
	private static readonly Stopwatch Stopwatch;

	private static bool _requestCancel;

	/// <summary>
	/// Set once the whole migration has run.
	/// </summary>
	internal static bool IsMigrationSuccessful => MigrationResult.Completed;

	private static int Main(string[] args)
	{
		int result = 0;
		CancellationTokenSource cts = new CancellationTokenSource();
		AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
		// Setting e.Cancel keeps the process alive, while the flag and token let the migration
		// stop and Main report the outcome.
		Console.CancelKeyPress += delegate(object _, ConsoleCancelEventArgs e)
		{
			e.Cancel = true;
			_requestCancel = true;
			cts.Cancel();
		};
		// This blocks until the migration finishes. A failure surfaces here wrapped in an
		// AggregateException; after Ctrl+C the run ends as not successful.
		try
		{
			result = InternalMainAsync(args, cts.Token).Result;
		}
		catch (AggregateException) when (_requestCancel)
		{
			// Exceptions are swallowed only while a cancel was requested; any other failure
			// propagates out of Main.
			result = 1;
		}
		// The message also shows when the task returned normally after Ctrl+C; ReadLine keeps the
		// console open until Enter.
		if (_requestCancel)
		{
			Console.WriteLine("Elapsed: {0}", Stopwatch.Elapsed);
			Console.WriteLine("Migration not successful! Please contact support ...");
			Console.ReadLine();
		}
		return result;
	}

	private static async Task<int> InternalMainAsync(string[] args, CancellationToken cancellationToken)
	{
		CommandLineParserResult commandLine = CommandLineParserResult.Parse(args);
		MigratorSettingsSourceSource settingsSource = new MigratorSettingsSourceSource(commandLine.Settings);
		// settingsSource is registered under both service types, so MemorySettingsSource and
		// IDynamicSettingsSourceUpdater resolve to this same object.
		ApplicationController applicationController = new ApplicationConfigurator()
			.WithAssembly(typeof(Program).Assembly)
			.WithAssembly(typeof(StartupServiceController).Assembly)
			.WithInstance(commandLine)
			.WithInstance(settingsSource, typeof(MemorySettingsSource), typeof(IDynamicSettingsSourceUpdater))
			.Configure()
			.Resolve<ApplicationController>();
		return await applicationController.RunAsync(cancellationToken).ConfigureAwait(false);
	}

	private static Assembly OnAssemblyResolve(object _, ResolveEventArgs args)
	{
		try
		{
			// Returning null for other names lets the runtime carry on with its normal lookup.
			if (!args.Name.Contains("Finkit.ManicTime.Shared.Win"))
			{
				return null;
			}
			return ResolveAssembly();
		}
		catch (Exception e)
		{
			Console.WriteLine(string.Format("Failed to resolve assembly '{0}' from '{1}'. {2}", args.Name, args.RequestingAssembly?.GetName().ToString(), e));
			return null;
		}
	}

	private static Assembly ResolveAssembly()
	{
		// The relative path is resolved against the current working directory, not the
		// executable's folder.
		string pluginsDirectory = Path.Combine("..", "plugins");
		string assemblyFileName = "Finkit.ManicTime.Shared.Win.dll";
		FileInfo file = new FileInfo(Path.Combine(pluginsDirectory, assemblyFileName));
		if (!file.Exists)
		{
			throw new InvalidOperationException("Failed to find assembly " + file.FullName);
		}
		return Assembly.LoadFile(file.FullName);
	}

	static Program()
	{
		Stopwatch = Stopwatch.StartNew();
	}
}
