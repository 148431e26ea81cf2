// Stand-in for the outside shared library's startup services (Finkit.ManicTime.Shared.StartupServices).
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.StartupServices
{
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    /// <summary>Success lets the next service start; Stopped and Failed end the run.</summary>
    public enum StartupServiceStartResult
    {
        Success,
        Stopped,
        Failed
    }

    public interface IStartupServiceRegistry
    {
        void Add<T>() where T : IStartupService;
    }
}
