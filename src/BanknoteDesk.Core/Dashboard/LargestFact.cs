/*
 * Pairs a banknote type with whole-number width and height values.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Dashboard;

public record LargestFact(BanknoteType Type, int WidthMm, int HeightMm);
