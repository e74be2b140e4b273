/*
 * Low, Medium and High reliability grades; Low is the zero default.
 */
namespace BanknoteDesk.Core;

public enum ReliabilityLevel
{
    Low,
    Medium,
    High
}
