/*
 * Pairs a banknote type with a whole-number year, stored as given.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Dashboard;

public record OldestFact(BanknoteType Type, int Year);
