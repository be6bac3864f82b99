/*
 * Holds a license key, instance ID, status, optional plan and customer email, last validation time
 * and optional expiry.
 */
namespace Lorvavo.Services;

public sealed class LicenseState
{
    public string Key { get; set; } = "";
    public string InstanceId { get; set; } = "";
    public string Status { get; set; } = "";
    public string? Plan { get; set; }
    public string? CustomerEmail { get; set; }
    public DateTime LastValidated { get; set; }
    public DateTime? ExpiresAt { get; set; }
}
