using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Lorvavo.Services;

/// <summary>
/// Lorvavo Pro license, validated against Lemon Squeezy's License API:
/// activate/deactivate/validate HTTPS calls authenticated by the buyer's
/// license key.
/// </summary>
public sealed class LicenseService
{
    const string Api = "https://api.lemonsqueezy.com/v1/licenses/";
    const int StoreId = 507284;

    static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(7);
    /// <summary>
    /// Shared for the app's lifetime; a call slower than 20 seconds ends in TaskCanceledException,
    /// which the callers treat as being offline.
    /// </summary>
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    readonly string _file = Path.Combine(AppServices.DataDir, "license.json");

    public LicenseState? State { get; private set; }

    public event Action? Changed;

    /// <summary>
    /// True when the last failed activation was Lemon's generic
    /// "all activations are in use" — which for a second PC usually means
    /// THIS PC is still registered (for example after reinstalling Windows,
    /// when the old local state was lost). The Pro page then offers a reset
    /// instead of telling the buyer to go find their first PC.
    /// </summary>
    public bool LastErrorWasLimit { get; private set; }

    public LicenseService()
    {
        // An unreadable or corrupt file falls back to the free tier instead of failing startup;
        // the next successful activation overwrites it.
        try
        {
            if (File.Exists(_file))
                State = JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(_file));
        }
        catch { State = null; }
    }

    public bool IsPro => State is { } s && IsValid(s, DateTime.UtcNow);

    /// <summary>Validity rule: status active, an instance id, a recent-enough
    /// server check, and no expired renewal window.</summary>
    internal static bool IsValid(LicenseState s, DateTime nowUtc)
    {
        if (s.Status != "active" || string.IsNullOrEmpty(s.InstanceId)) return false;
        // A check time more than an hour in the future does not count.
        if (s.LastValidated > nowUtc.AddHours(1)) return false;
        // Checked against the last successful server answer, so a 7-day grace means a check 6 days
        // 23 hours old still passes and one exactly 7 days old fails.
        if (nowUtc - s.LastValidated >= OfflineGrace) return false;
        // A null expiry means the license has no renewal window and never expires on this rule.
        return s.ExpiresAt is not { } exp || exp > nowUtc;
    }

    public string StatusText
    {
        get
        {
            if (State is not { } s) return Loc.T("Besplatna verzija");
            if (IsPro) return Loc.T("Lorvavo Pro je aktivan");
            return s.Status switch
            {
                "expired" => Loc.T("Pretplata je istekla"),
                "disabled" => Loc.T("Licenca je onemogućena"),
                "active" => Loc.T("Licenca nije proverena više od 7 dana — poveži se na internet"),
                _ => Loc.T("Licenca nije aktivna"),
            };
        }
    }

    /// <summary>Activate a key bought from Lemon Squeezy.</summary>
    public async Task<(bool ok, string message)> ActivateAsync(string key)
    {
        key = key.Trim();
        // Anything shorter after trimming is rejected locally without a server call.
        if (key.Length < 8)
            return (false, Loc.T("Upiši licencni ključ iz mejla koji si dobio posle kupovine."));
        // Checked before any network call so no activation slot is used while sales are off.
        if (!LicenseConfig.SalesConfigured)
            return (false, Loc.T("Prodaja Lorvavo Pro još nije pokrenuta."));

        try
        {
            using var doc = await PostAsync("activate", new()
            {
                ["license_key"] = key,
                ["instance_name"] = DeviceLabel(),
            });
            var root = doc.RootElement;
            // Reset on every answered call so a stale limit flag from an earlier attempt cannot
            // offer a reset; a transport failure leaves the previous value.
            LastErrorWasLimit = false;
            if (!Bool(root, "activated"))
            {
                // Matched on the server's error wording, so a change in that wording turns the
                // flag off silently.
                LastErrorWasLimit = root.TryGetProperty("error", out var be)
                    && (be.GetString() ?? "").Contains("activation limit", StringComparison.OrdinalIgnoreCase);
                return (false, ErrorText(root));
            }
            // The key must be a Lorvavo PRO key — do not let a different LS
            // product unlock the Pro flag.
            if (!OurProduct(root))
            {
                // The slot was just taken on the server for a key that is not ours, so it is
                // released before refusing; the result of that release is ignored.
                await DeactivateRemote(key, Str(root, "instance", "id") ?? "");
                return (false, Loc.T("Ovaj ključ nije za Lorvavo Pro."));
            }

            // The instance id comes only from the activate response; if it is missing, State is
            // saved with an empty id and IsValid rejects it.
            State = FromResponse(root, key, Str(root, "instance", "id"));
            Save();
            AppServices.Log.Success("Pro", Loc.T("Lorvavo Pro aktiviran na ovom računaru ({0}).", State.Plan ?? ""));
            Changed?.Invoke();
            // Activation can succeed on the server yet leave Pro off (for example an expired or
            // non-active status), in which case the status text explains why.
            return IsPro ? (true, Loc.T("Lorvavo Pro je aktiviran. Hvala na podršci!")) : (false, StatusText);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return (false, Loc.T("Nema veze sa serverom za licence. Proveri internet i pokušaj ponovo."));
        }
    }

    /// <summary>
    /// Re-check with the server. A definitive answer refreshes the local
    /// state; a transport failure keeps the last known state — unless the
    /// 7-day offline window has passed, in which case Pro locks until the PC
    /// is online again.
    /// </summary>
    public async Task RefreshAsync(bool force = false)
    {
        if (State is not { } cur || string.IsNullOrEmpty(cur.InstanceId))
            return;
        // Skips the network while the state is still valid and was checked under 24 hours ago;
        // force always calls the server. An invalid state is re-checked every time.
        if (!force && IsValid(cur, DateTime.UtcNow)
            && DateTime.UtcNow - cur.LastValidated < TimeSpan.FromHours(24))
            return;

        try
        {
            using var doc = await PostAsync("validate", new()
            {
                ["license_key"] = cur.Key,
                ["instance_id"] = cur.InstanceId,
            });
            var root = doc.RootElement;
            // Taken before State is replaced, so Changed fires only when the Pro flag actually
            // flips.
            var wasPro = IsPro;
            // Never trust a bare `valid` flag: classify the body first, on
            // the license_key/error properties.
            var outcome = Classify(root);
            if (outcome == "ours")
            {
                State = FromResponse(root, cur.Key, cur.InstanceId);
                // A body classified as ours but with valid false must not stay "active", or
                // IsValid would still grant Pro.
                if (!Bool(root, "valid") && State.Status == "active")
                    State.Status = "inactive";
            }
            else if (outcome == "gone")
            {
                // Definitively revoked/deactivated — Pro locks.
                State = new LicenseState
                {
                    Key = cur.Key, InstanceId = cur.InstanceId,
                    Status = "inactive", LastValidated = DateTime.UtcNow,
                };
            }
            else
            {
                // Unrecognized body (captive portal etc.): keep the last
                // known state instead of locking a paying user out.
                var why = root.TryGetProperty("error", out var werr) && werr.ValueKind == JsonValueKind.String
                    ? werr.GetString() : null;
                AppServices.Log.Warn("Pro", Loc.T("Provera licence nije uspela, važi poslednja provera: {0}", why ?? "?"));
                return;
            }
            Save();
            if (wasPro != IsPro)
            {
                AppServices.Log.Info("Pro", StatusText);
                Changed?.Invoke();
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // Offline: the last known state keeps applying until the grace
            // window runs out, after which IsPro goes false and Pro locks.
        }
    }

    public async Task<(bool ok, string message)> DeactivateAsync()
    {
        // Nothing stored counts as already deactivated, with an empty message.
        if (State is not { } cur) return (true, "");
        // Remote deactivation frees the activation slot on Lemon's server.
        // Local-only removal is allowed ONLY when the server affirmatively
        // says the activation is already gone (the "gone" outcome) — never
        // for transport failures or garbage responses, so a failed call can
        // never silently lock a paying user out while the slot stays used.
        if (!await DeactivateRemote(cur.Key, cur.InstanceId))
            return (false, Loc.T("Server nije potvrdio deaktivaciju, pa je licenca ostala na ovom računaru. Proveri internet i pokušaj ponovo."));
        State = null;
        // The in-memory state is already cleared; a failed delete only leaves the file, which the
        // constructor would reload on next start.
        try { File.Delete(_file); } catch { }
        AppServices.Log.Info("Pro", Loc.T("Lorvavo Pro deaktiviran na ovom računaru."));
        Changed?.Invoke();
        return (true, Loc.T("Licenca je uklonjena sa ovog računara — možeš je aktivirati na drugom."));
    }

    /// <summary>Non-identifying label for the seat list on the license
    /// server: "PC-" plus the first 8 hex digits of a SHA-256 hash of the
    /// machine name and user name.</summary>
    static string DeviceLabel()
    {
        // Same machine name and user name always give the same label, so reinstalling on the same
        // PC reuses it.
        var raw = $"{Environment.MachineName}|{Environment.UserName}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // Eight hex digits are the first 4 bytes of the hash.
        return "PC-" + Convert.ToHexString(hash)[..8];
    }

    static async Task<JsonDocument> PostAsync(string action, Dictionary<string, string> form)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, Api + action)
        {
            Content = new FormUrlEncodedContent(form),
        };
        req.Headers.Accept.ParseAdd("application/json");
        using var resp = await Http.SendAsync(req);
        // Deliberately no EnsureSuccessStatusCode: the License API returns
        // error details in the JSON body of non-2xx responses, which callers
        // need; genuine transport failures still throw HttpRequestException.
        return JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
    }

    static async Task<bool> DeactivateRemote(string key, string instance)
    {
        // An empty instance id can never be deactivated remotely, so DeactivateAsync refuses local
        // removal for such a state.
        if (string.IsNullOrEmpty(instance)) return false;
        try
        {
            using var doc = await PostAsync("deactivate", new()
            {
                ["license_key"] = key,
                ["instance_id"] = instance,
            });
            var root = doc.RootElement;
            // Only these two outcomes justify local removal (see caller).
            return Bool(root, "deactivated") || Classify(root) == "gone";
        }
        catch { return false; }
    }

    static bool OurProduct(JsonElement root)
    {
        // Without meta the response cannot prove the product, so it is treated as not ours.
        if (!root.TryGetProperty("meta", out var meta)) return false;
        // Require the store to match TOO: product ids are store-scoped, so a
        // same-numbered product in a different store must not unlock Pro.
        return meta.TryGetProperty("store_id", out var store)
            && store.ValueKind == JsonValueKind.Number && store.GetInt32() == StoreId
            && meta.TryGetProperty("product_id", out var pid)
            && pid.ValueKind == JsonValueKind.Number
            && Array.Exists(LicenseConfig.ProductIds, i => i == pid.GetInt32());
    }

    /// <summary>What a validate call's JSON body actually says:
    /// ours: a license_key object for our own Pro product;
    /// gone: the error says the license/instance is not found.
    /// Anything else is "unknown" (proxies, captive portals, other
    /// endpoints) and must never be treated as a definitive deactivation.</summary>
    internal static string Classify(JsonElement root)
    {
        // Requires our product as well as a license_key object, so a valid key for another product
        // is classified as unknown, not ours.
        if (root.TryGetProperty("license_key", out var lk) && lk.ValueKind == JsonValueKind.Object
            && OurProduct(root))
            return "ours";
        if (root.TryGetProperty("error", out var err) && err.ValueKind == JsonValueKind.String)
        {
            var text = err.GetString() ?? "";
            // The only error text that counts as a definitive removal; every other error stays
            // unknown and keeps the last known state.
            if (text.Contains("not found", StringComparison.OrdinalIgnoreCase))
                return "gone";
        }
        return "unknown";
    }

    /// <summary>Builds the local state from a License API response. The
    /// expiry stays null when it is absent or unparseable.</summary>
    static LicenseState FromResponse(JsonElement root, string key, string? instance)
    {
        DateTime? expires = null;
        if (root.TryGetProperty("license_key", out var lk)
            && lk.TryGetProperty("expires_at", out var ex)
            && ex.ValueKind == JsonValueKind.String
            && DateTimeOffset.TryParse(ex.GetString(),
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var dto))
            expires = dto.UtcDateTime;

        return new LicenseState
        {
            Key = key,
            InstanceId = instance ?? "",
            Status = Str(root, "license_key", "status") ?? "inactive",
            Plan = Str(root, "meta", "product_name"),
            CustomerEmail = Str(root, "meta", "customer_email"),
            ExpiresAt = expires,
            LastValidated = DateTime.UtcNow,
        };
    }

    static string ErrorText(JsonElement root)
    {
        var raw = root.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String
            ? e.GetString() ?? "" : "";
        // Recognizing known substrings turns a puzzling dead end into an
        // actionable message.
        if (raw.Contains("activation limit", StringComparison.OrdinalIgnoreCase))
            return Loc.T("Ključ je već aktiviran na drugom računaru (ili pre reinstalacije Windows-a). Deaktiviraj ga tamo (Lorvavo → Lorvavo Pro → Deaktiviraj), ili klikni „Zatraži reset aktivacije”.");
        // Checked after the activation limit text, so that more specific message wins when both
        // words appear.
        if (raw.Contains("not found", StringComparison.OrdinalIgnoreCase)
            || raw.Contains("invalid", StringComparison.OrdinalIgnoreCase))
            return Loc.T("Ključ nije pronađen. Proveri da li si ga tačno prekopirao.");
        if (raw.Contains("expired", StringComparison.OrdinalIgnoreCase))
            return Loc.T("Pretplata je istekla");
        return Loc.T("Aktivacija nije uspela: {0}", raw.Length > 0 ? raw : "?");
    }

    static bool Bool(JsonElement root, string name)
        => root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

    static string? Str(JsonElement root, string obj, string name)
        => root.TryGetProperty(obj, out var o) && o.ValueKind == JsonValueKind.Object
           && o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
           ? v.GetString() : null;

    void Save()
    {
        try
        {
            // Written to a temporary file and then moved over the real one so a crash mid-write
            // never leaves a half-written license.json.
            var tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(State, Json));
            File.Move(tmp, _file, overwrite: true);
        }
        catch (Exception ex) { AppServices.Log.Error("Pro", ex.Message); }
    }
}
