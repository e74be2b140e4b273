namespace BanknoteDesk.App.Services;

/// <summary>Short messages to the user; the main window shows each for a few seconds.</summary>
public sealed class NotificationService
{
    public event Action<string>? Notified;

    public void Notify(string message) => Notified?.Invoke(message);
}
