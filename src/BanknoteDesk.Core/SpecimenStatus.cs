namespace BanknoteDesk.Core;

/// <summary>
/// Printing state of a catalogued note.
/// </summary>
public enum SpecimenStatus
{
    /// <summary>An ordinary issued note.</summary>
    Issued,

    /// <summary>
    /// Specimen print of a note.
    /// </summary>
    Specimen,

    Essai,

    /// <summary>Printed but never issued.</summary>
    NonIssued
}
