/*
 * Three-step scale from Low to High; Low is the zero default value.
 */
namespace BanknoteDesk.Core;

public enum ConfidenceLevel
{
    Low,
    Medium,
    High
}
