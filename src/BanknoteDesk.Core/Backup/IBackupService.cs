namespace BanknoteDesk.Core.Backup;

/// <summary>
/// Creates and restores backups of the local data.
/// </summary>
public interface IBackupService
{
    /// Crée un ZIP horodaté dans Documents/BanknoteDesk/Backups.
    Task<string> CreateBackupAsync(CancellationToken ct = default);

    /// Date du backup le plus récent, ou null s'il n'y en a pas encore.
    DateTime? LastBackupAt();

    /// Restaure les données depuis un ZIP de backup.
    /// Pré-requis : l'appelant gère le flow UX (sauvegarde existante, redémarrage).
    Task RestoreAsync(string zipPath, CancellationToken ct = default);
}
