using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace Lorvavo.Services;

/// <summary>
/// Result of <see cref="UpdateService.CheckAsync"/>: Message is ready to show, Manifest is set
/// only when State is Available.
/// </summary>
public sealed record UpdateCheckResult(UpdateCheckState State, string Message, UpdateManifest? Manifest);

/// <summary>
/// Proverava da li postoji novija verzija (JSON manifest sa adrese iz podešavanja), preuzima
/// installer uz SHA-256 proveru i pokreće ga.
/// </summary>
public sealed class UpdateService
{
    static readonly HttpClient SharedHttp = new() { Timeout = TimeSpan.FromSeconds(20) };
    static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    private readonly Func<string?> _manifestUrl;
    private readonly HttpClient _http;

    /// <summary>
    /// The address is read from the settings on every use, so a changed UpdateManifestUrl counts
    /// without a restart.
    /// </summary>
    public UpdateService() : this(() => AppServices.Settings.Data.UpdateManifestUrl, SharedHttp) { }

    /// <summary>A fixed manifest address and client, without AppServices.</summary>
    internal UpdateService(string? manifestUrl, HttpClient http) : this(() => manifestUrl, http) { }

    private UpdateService(Func<string?> manifestUrl, HttpClient http)
    {
        _manifestUrl = manifestUrl;
        _http = http;
    }

    public bool IsConfigured => !string.IsNullOrWhiteSpace(_manifestUrl());

    /// <summary>
    /// Reads the manifest and compares its version with the running one. Never throws: every
    /// outcome comes back as a state with its message.
    /// </summary>
    public async Task<UpdateCheckResult> CheckAsync()
    {
        string? url = _manifestUrl();
        if (string.IsNullOrWhiteSpace(url))
            return new(UpdateCheckState.NotConfigured, Loc.T("Server za ažuriranja još nije podešen."), null);

        string text;
        try { text = await _http.GetStringAsync(url.Trim()); }
        catch (Exception)
        {
            return new(UpdateCheckState.Failed, Loc.T("Provera nije uspela (nema interneta ili server nije dostupan)."), null);
        }

        UpdateManifest? m;
        try { m = JsonSerializer.Deserialize<UpdateManifest>(text, Json); }
        catch (JsonException) { m = null; }
        // Without a readable version, an installer address and its hash nothing can be offered.
        var latest = AppVersion.TryParse(m?.Version);
        if (m is null || latest is null || string.IsNullOrWhiteSpace(m.Url) || string.IsNullOrWhiteSpace(m.Sha256))
            return new(UpdateCheckState.Failed, Loc.T("Informacije o ažuriranju su neispravne."), null);

        var current = AppVersion.TryParse(AppVersion.Text);
        if (current is not null && new Version(latest.Major, latest.Minor, latest.Build) <= current)
            return new(UpdateCheckState.UpToDate, Loc.T("Imaš najnoviju verziju ({0}).", AppVersion.Text), null);
        return new(UpdateCheckState.Available, Loc.T("Dostupna je verzija {0}.", latest.ToString(3)), m);
    }

    /// <summary>
    /// Downloads the installer into the temp folder and returns its path. Progress goes 0–100 when
    /// the server sends the length. A hash that differs from the manifest deletes the file and
    /// throws; a cancelled or failed download deletes the partial file as well.
    /// </summary>
    public async Task<string> DownloadAsync(UpdateManifest manifest, IProgress<double> progress, CancellationToken token)
    {
        string name = Path.GetFileName(new Uri(manifest.Url).LocalPath);
        if (string.IsNullOrWhiteSpace(name)) name = "Lorvavo-setup.exe";
        string dir = Path.Combine(Path.GetTempPath(), "Lorvavo-update");
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);

        try
        {
            using var response = await _http.GetAsync(manifest.Url, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            long? total = response.Content.Headers.ContentLength;

            using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using (var src = await response.Content.ReadAsStreamAsync(token))
            await using (var dst = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[81920];
                long done = 0;
                int n;
                while ((n = await src.ReadAsync(buffer, token)) > 0)
                {
                    await dst.WriteAsync(buffer.AsMemory(0, n), token);
                    sha.AppendData(buffer, 0, n);
                    done += n;
                    if (total > 0) progress.Report(done * 100.0 / total.Value);
                }
            }

            string hash = Convert.ToHexString(sha.GetHashAndReset());
            if (!hash.Equals(manifest.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(Loc.T("Preuzeti fajl nije ispravan (SHA-256 se ne poklapa). Fajl je obrisan i ništa nije instalirano."));
            return path;
        }
        catch
        {
            try { File.Delete(path); } catch { }
            throw;
        }
    }

    /// <summary>Pokreće preuzeti installer (kroz shell, da bi Windows tražio UAC ako treba).</summary>
    public static void LaunchInstaller(string path)
    {
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
