/*
 * Turns the process arguments into a command name and a settings object. The first argument
 * becomes the command name, and each later argument is split into a setting name and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    /// <summary>
    /// The command line: the command name first, then app settings as Name=Value.
    /// </summary>
    public class CommandLineParserResult
    {
        public CommandLineParserResult(string selectedCommandName, DynamicSettings settings)
        {
            SelectedCommandName = selectedCommandName;
            Settings = settings;
        }

        public string SelectedCommandName { get; }

        public DynamicSettings Settings { get; }

        /// <summary>
        /// A setting without '=' is rejected.
        /// </summary>
        public static CommandLineParserResult Parse(string[] args)
        {
            var settings = new Dictionary<string, object>();
            foreach (var argument in args.Skip(1))
            {
                var separator = argument.IndexOf('=');
                // A '=' at index 0 (an empty name) is rejected along with a missing one. A later
                // duplicate name overwrites the earlier value.
                if (separator <= 0)
                    throw new ArgumentException($"Expected Name=Value, got '{argument}'");
                // Only the first '=' splits the argument, so 'A=b=c' gives the name A and the
                // value 'b=c'.
                settings[argument.Substring(0, separator)] = argument.Substring(separator + 1);
            }

            return new CommandLineParserResult(args.FirstOrDefault(), new DynamicSettings(settings));
        }
    }
}
