using System;
using System.Diagnostics;

/// <summary>
/// Console output for what the user must see; timing scopes and step messages go to the trace.
/// </summary>
internal static class Logger
{
    public static void Log(string message) => Console.WriteLine(message);

    public static void Log(Exception exception) => Console.Error.WriteLine(exception);

    public static void Error(string message) => Console.Error.WriteLine(message);

    public static IDisposable Measure(string name, object data) => LogScope.Begin(name, data);
}

/// <summary>
/// Times the work between its start and its disposal and writes the name and elapsed time to the trace.
/// </summary>
internal sealed class LogScope : IDisposable
{
    private readonly string name;
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();

    private LogScope(string name)
    {
        this.name = name;
    }

    public static IDisposable Begin(string name, object data) => new LogScope(data == null ? name : name + " " + data);

    public void Dispose() => Trace.WriteLine($"{name}: {stopwatch.Elapsed}");
}

internal static class MeasureTime
{
    public static IDisposable Start(string name) => LogScope.Begin(name, null);
}

internal static class Timing
{
    public static IDisposable Start(string name) => LogScope.Begin(name, null);
}

internal static class TraceScope
{
    public static IDisposable StartLevel(int level, string name) => LogScope.Begin(name, level);
}

internal static class DebugServices
{
    public static class Performance
    {
        public static IDisposable Measure([System.Runtime.CompilerServices.CallerMemberName] string name = null) => LogScope.Begin(name, null);
    }
}

internal sealed class LogMessage
{
    public string Text { get; }

    private LogMessage(string text)
    {
        Text = text;
    }

    public static LogMessage Create(string text) => new LogMessage(text);
}

internal static class ErrorLogger
{
    public static void Log(LogMessage message) => Trace.WriteLine(message.Text);
}
