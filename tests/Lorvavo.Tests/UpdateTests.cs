/*
 * Tests UpdateService's manifest check and installer download against a small HTTP server the
 * fixture runs itself. The constructor borrows a free loopback port from a short-lived
 * TcpListener, starts HttpListener on it and leaves Serve running; Serve answers each request from
 * _files or with 404 until Close makes GetContextAsync throw. Tests publish a manifest or
 * installer by putting bytes into _files before calling the service.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Lorvavo.Services;

namespace Lorvavo.Tests;

/// <summary>The manifest and the installer are served by the test itself on 127.0.0.1.</summary>
public sealed class UpdateTests : IDisposable
{
    readonly HttpListener _listener = new();
    readonly ConcurrentDictionary<string, byte[]> _files = new();
    readonly HttpClient _http = new();
    readonly string _base;

    public UpdateTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        // Stopping the probe frees the port for HttpListener to bind.
        probe.Stop();
        _base = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_base);
        _listener.Start();
        // Not awaited: the loop runs for the life of the fixture.
        _ = Serve();
    }

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext ctx;
            // Close in Dispose makes this throw, which ends the loop.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            // The URL path without its leading slash is the dictionary key.
            if (_files.TryGetValue(ctx.Request.Url!.AbsolutePath.TrimStart('/'), out var body))
            {
                ctx.Response.ContentLength64 = body.Length;
                await ctx.Response.OutputStream.WriteAsync(body);
            }
            else ctx.Response.StatusCode = 404;
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
        _http.Dispose();
        // The service's download folder goes too once it is empty.
        try { Directory.Delete(Path.Combine(Path.GetTempPath(), "Lorvavo-update")); } catch { }
    }

    [Fact]
    public async Task WithoutAnAddressNothingIsAsked()
    {
        // A blank address leaves the service unconfigured, so CheckAsync returns NotConfigured.
        var svc = new UpdateService(" ", _http);
        Assert.False(svc.IsConfigured);
        var r = await svc.CheckAsync();
        Assert.Equal(UpdateCheckState.NotConfigured, r.State);
        Assert.Equal("Server za ažuriranja još nije podešen.", r.Message);
    }

    [Theory]
    [InlineData("{\"version\":\"{cur}\",\"url\":\"http://127.0.0.1/x.exe\",\"sha256\":\"ab\"}", UpdateCheckState.UpToDate, "Imaš najnoviju verziju ({cur}).")]
    [InlineData("{\"version\":\"{cur}.0\",\"url\":\"http://127.0.0.1/x.exe\",\"sha256\":\"ab\"}", UpdateCheckState.UpToDate, "Imaš najnoviju verziju ({cur}).")]
    [InlineData("{\"Version\":\"999.1\",\"Date\":\"01.02.2030\",\"Url\":\"http://127.0.0.1/x.exe\",\"Sha256\":\"ab\"}", UpdateCheckState.Available, "Dostupna je verzija 999.1.0.")]
    [InlineData("{\"version\":\"999.1\",\"url\":", UpdateCheckState.Failed, "Informacije o ažuriranju su neispravne.")]
    [InlineData("{\"version\":\"nova\",\"url\":\"http://127.0.0.1/x.exe\",\"sha256\":\"ab\"}", UpdateCheckState.Failed, "Informacije o ažuriranju su neispravne.")]
    [InlineData(null, UpdateCheckState.Failed, "Provera nije uspela (nema interneta ili server nije dostupan).")]
    public async Task CheckComparesTheManifestWithTheRunningVersion(string? manifest, UpdateCheckState state, string message)
    {
        // {cur} becomes the running version, so the cases cover an exact match, a trailing .0 and
        // a far newer 999.1; a null manifest leaves the path unserved and the server answers 404.
        if (manifest is not null) _files["manifest.json"] = Encoding.UTF8.GetBytes(manifest.Replace("{cur}", AppVersion.Text));
        var svc = new UpdateService(_base + "manifest.json", _http);
        Assert.True(svc.IsConfigured);

        var r = await svc.CheckAsync();

        Assert.Equal(state, r.State);
        Assert.Equal(message.Replace("{cur}", AppVersion.Text), r.Message);
        // Only an Available result carries the manifest, and its Date is read from capitalised
        // property names.
        Assert.Equal(state == UpdateCheckState.Available, r.Manifest is not null);
        if (r.Manifest is not null) Assert.Equal("01.02.2030", r.Manifest.Date);
    }

    sealed class Collect : IProgress<double>
    {
        public readonly List<double> Values = [];
        public void Report(double value) => Values.Add(value);
    }

    (UpdateManifest m, byte[] body) Installer(bool rightHash)
    {
        var body = RandomNumberGenerator.GetBytes(200_000);
        string name = $"setup-{Guid.NewGuid():N}.exe";
        _files[name] = body;
        // With rightHash false the hash covers the body minus its first byte, so the download
        // cannot match.
        var hash = Convert.ToHexString(SHA256.HashData(rightHash ? body : body[1..])).ToLowerInvariant();
        return (new UpdateManifest { Version = "999.1", Url = _base + name, Sha256 = hash }, body);
    }

    [Fact]
    public async Task MatchingDownloadIsKeptWithFullProgress()
    {
        var (m, body) = Installer(rightHash: true);
        var progress = new Collect();

        string path = await new UpdateService(_base + "manifest.json", _http).DownloadAsync(m, progress, CancellationToken.None);
        try
        {
            Assert.Equal(body, File.ReadAllBytes(path));
            // The last progress report must be exactly 100.
            Assert.Equal(100, progress.Values[^1]);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task MismatchedDownloadIsDeletedAndRefused()
    {
        var (m, _) = Installer(rightHash: false);
        // Where the download would land: the Lorvavo-update temp folder plus the file name from
        // the URL.
        string path = Path.Combine(Path.GetTempPath(), "Lorvavo-update", Path.GetFileName(new Uri(m.Url).LocalPath));

        var ex = await Assert.ThrowsAnyAsync<Exception>(() =>
            new UpdateService(_base + "manifest.json", _http).DownloadAsync(m, new Collect(), CancellationToken.None));

        Assert.Equal("Preuzeti fajl nije ispravan (SHA-256 se ne poklapa). Fajl je obrisan i ništa nije instalirano.", ex.Message);
        // After a mismatch the downloaded file must be gone.
        Assert.False(File.Exists(path));
    }
}
