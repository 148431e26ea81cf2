using System;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public abstract record ConsoleEntry(string Message)
    {
        public sealed record Info(string Message) : ConsoleEntry(Message);

        public sealed record Error(string Message) : ConsoleEntry(Message);
    }

    /// <summary>
    /// Writes what the user must see: information to the output, errors to the error output.
    /// </summary>
    public static class ConsoleWriter
    {
        public static void WriteEntry(ConsoleEntry entry)
        {
            if (entry is ConsoleEntry.Error)
                Console.Error.WriteLine(entry.Message);
            else
                Console.WriteLine(entry.Message);
        }

        /// <summary>
        /// Writes the title now and its end when the returned scope is disposed.
        /// </summary>
        public static IDisposable BeginSection(string title, object data)
        {
            WriteEntry(new ConsoleEntry.Info(data == null ? title : $"{title} {data}"));
            return new Section(title);
        }

        private sealed class Section : IDisposable
        {
            private readonly string title;

            public Section(string title)
            {
                this.title = title;
            }

            public void Dispose() => WriteEntry(new ConsoleEntry.Info($"{title} done"));
        }
    }
}
