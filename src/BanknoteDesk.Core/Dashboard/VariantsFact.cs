/*
 * Pairs a banknote type with an integer variant count, unvalidated.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Dashboard;

public record VariantsFact(BanknoteType Type, int Variants);
