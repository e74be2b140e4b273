/*
 * Pairs an image's local file path with its SHA-256 hash string.
 */
namespace BanknoteDesk.Core.Images;

public record StoredImage(string LocalPath, string Sha256);
