/*
 * Values ILicenseEngine.Mode reports; Locked is the zero default value.
 */
namespace BanknoteDesk.Core.Licensing;

public enum LicenseMode
{
    Locked,
    Trial,
    Full
}
