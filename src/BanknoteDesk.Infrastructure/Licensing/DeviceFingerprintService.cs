using System.Security.Cryptography;
using System.Text;
using BanknoteDesk.Core.Licensing;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>
/// SHA-256 of the machine id (where the system has one), the machine name and the user name.
/// </summary>
public sealed class DeviceFingerprintService : IDeviceFingerprintService
{
    private const string MachineIdFile = "/etc/machine-id";

    public string Fingerprint()
    {
        var machineId = File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : "";
        var identity = $"{machineId}|{Environment.MachineName}|{Environment.UserName}";
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(identity)));
    }
}
