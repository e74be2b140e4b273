/*
 * Immutable record holding a source's name, licence text and URL.
 */
namespace BanknoteDesk.App.ViewModels;

public record SourceInfo(string Name, string License, string Url);
