/*
 * Named option with an optional Id; ToString returns Name for display.
 */
namespace BanknoteDesk.App.ViewModels;

public record StorageOption(Guid? Id, string Name)
{
    public override string ToString() => Name;
}
