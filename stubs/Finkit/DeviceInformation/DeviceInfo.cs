// Stand-in for the outside shared library's device and system information (Finkit.ManicTime.Shared.DeviceInformation, .SystemInformation).
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.SystemInformation;

namespace Finkit.ManicTime.Shared.SystemInformation
{
    public class SystemEnvironment
    {
        public static SystemEnvironment Current { get; } = new SystemEnvironment();

        public string MachineName => Environment.MachineName;

        public string UserName => Environment.UserName;
    }
}

namespace Finkit.ManicTime.Shared.DeviceInformation
{
    public class DeviceInfo
    {
        public DeviceInfo(string environmentId)
        {
            EnvironmentId = environmentId;
        }

        /// <summary>The same for every run of one user on one machine.</summary>
        public string EnvironmentId { get; }
    }

    public interface IDeviceInfoReader
    {
        Task<DeviceInfo> ReadAsync(CancellationToken cancellationToken);
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
        public Task<DeviceInfo> ReadAsync(CancellationToken cancellationToken)
        {
            var environment = SystemEnvironment.Current;
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(environment.MachineName + "/" + environment.UserName));
            return Task.FromResult(new DeviceInfo(new Guid(hash).ToString()));
        }
    }
}
