using Lorvavo.Services;

namespace Lorvavo.Tests;

/// <summary>FPS test parsing, live PresentMon lines, session analysis and the report store.</summary>
public class OverlayTests
{
    /// <summary>
    /// Row fills these columns in this order, with MsBetweenPresents last.
    /// </summary>
    private const string V1Header = "Application,ProcessID,SwapChainAddress,Runtime,SyncInterval,PresentFlags,AllowsTearing,PresentMode,Dropped,TimeInSeconds,MsInPresentAPI,MsBetweenPresents";

    /// <summary>
    /// The invariant culture keeps '.' as the decimal point; a ',' would split the field in the
    /// CSV.
    /// </summary>
    private static string Row(string chain, double ms) =>
        $"game.exe,42,{chain},DXGI,0,0,1,Hardware: Independent Flip,0,1.0,0.1,{ms.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    [Fact]
    public void FpsParse_UsesTheBusiestSwapChain()
    {
        var dir = Directory.CreateTempSubdirectory("lorvavo-test-");
        try
        {
            var csv = Path.Combine(dir.FullName, "pm.csv");
            // Five 50 ms frames on 0x2 and twenty 10 ms frames on 0x1. Only the busier chain is
            // used: 20 frames, 1000 / 10 = 100 fps, max 10 ms. Mixing the chains would raise the
            // max to 50.
            var rows = Enumerable.Range(0, 5).Select(_ => Row("0x2", 50))
                .Concat(Enumerable.Range(0, 20).Select(_ => Row("0x1", 10)));
            File.WriteAllLines(csv, rows.Prepend(V1Header));

            var r = FpsService.Parse(csv);

            Assert.Equal(20, r.Frames);
            Assert.Equal(100, r.AvgFps, 3);
            Assert.Equal(10, r.MaxFrameMs, 3);
        }
        finally { dir.Delete(true); }
    }

    /// <summary>
    /// Output without MsBetweenPresents, with 9 frames (fewer than 10), or with only a header must
    /// throw InvalidDataException.
    /// </summary>
    [Theory]
    [InlineData("Application,SwapChainAddress,MsUntilDisplayed", 20)]   // no MsBetweenPresents column
    [InlineData(V1Header, 9)]                                            // under 10 frames
    [InlineData(V1Header, 0)]                                            // header only
    public void FpsParse_RejectsUnusableOutput(string header, int frames)
    {
        var dir = Directory.CreateTempSubdirectory("lorvavo-test-");
        try
        {
            var csv = Path.Combine(dir.FullName, "pm.csv");
            File.WriteAllLines(csv, Enumerable.Range(0, frames).Select(_ => Row("0x1", 10)).Prepend(header));
            Assert.Throws<InvalidDataException>(() => FpsService.Parse(csv));
        }
        finally { dir.Delete(true); }
    }

    [Theory]
    [InlineData(V1Header, "DXGI")]
    [InlineData("Application,ProcessID,SwapChainAddress,PresentRuntime,PresentMode,MsBetweenPresents", "Vulkan")]
    public void LiveLines_FollowTheHeaderAndTheBusiestChain(string header, string runtime)
    {
        var cols = header.Split(',');
        // Line builds a row for whichever header is given, so both the Runtime and PresentRuntime
        // layouts get the same checks.
        string Line(string chain, string ms) => string.Join(",", cols.Select(c => c switch
        {
            "SwapChainAddress" => chain, "Runtime" or "PresentRuntime" => runtime,
            "PresentMode" => "Composed: Flip", "MsBetweenPresents" => ms, _ => "0"
        }));
        var p = new PresentMonLines();

        // Until a header arrives the column layout is unknown, so data lines are dropped. The
        // header itself and noise lines also return null.
        Assert.Null(p.Parse(Line("0xB", "16.7")));          // before the header
        Assert.Null(p.Parse(header));
        Assert.Null(p.Parse("warning: something"));
        Assert.Equal(16.7, p.Parse(Line("0xB", "16.7"))!.Value.Ms);   // first chain seen
        // B has one line and A now has one, and a tie keeps B. A's second line makes it 2 to 1, so
        // A takes over. B's next line only ties at 2, so A remains the main chain.
        Assert.Null(p.Parse(Line("0xA", "8")));             // A ties B: B stays the main chain
        var a = p.Parse(Line("0xA", "8.5"));                // A is now busier
        Assert.Equal((8.5, runtime, "Composed: Flip"), a!.Value);
        Assert.Null(p.Parse(Line("0xB", "16.7")));
    }

    /// <summary>
    /// Constant FPS and GPU load per sample, with one idle process on top so each sample has a Top
    /// list to extend.
    /// </summary>
    private static List<SessionSample> Samples(int n, double fps, double gpu) =>
        Enumerable.Range(0, n).Select(i => new SessionSample
        {
            T = i, Frames = (int)fps, Fps = fps, Cpu = 30, Gpu = gpu, RamPct = 50, GpuTemp = 70,
            Top = [new ProcCpu("chrome.exe", 1, 0)]
        }).ToList();

    /// <summary>
    /// At 59.5 fps and 60% GPU on a 144 Hz screen, the cap at 60 is named. At 110 fps and 97% GPU,
    /// the GPU is named. The 144 Hz hint appears only below 92% GPU.
    /// </summary>
    [Theory]
    [InlineData(59.5, 60, 144, "60")]                    // capped at 60 on a 144 Hz screen
    [InlineData(110, 97, 144, "97%")]                    // GPU-bound, no cap near 110
    public void Analyze_NamesTheBottleneck(double fps, double gpu, int hz, string expected)
    {
        // Frames = 120 samples × fps, matching the average.
        var r = SessionAnalyzer.Analyze("Game", "game.exe", DateTime.Now, Samples(120, fps, gpu),
            new FrameSnapshot { Frames = 120 * (long)fps, AvgFps = fps }, hz);

        Assert.True(r.HasFrames);
        Assert.Contains(expected, r.Bottleneck);
        var finding = Assert.Single(r.Findings, f => f.Title == r.Bottleneck);
        Assert.Equal(FindingLevel.Info, finding.Level);
        if (gpu < 92) Assert.Contains("144", finding.Detail);   // the screen could show more
    }

    [Fact]
    public void Analyze_BlamesTheProcessThatSpikedDuringStutters()
    {
        // Four samples with 5 stutters each (20 in total) have Updater.exe at 35% on top. One
        // stutter has no busy process and is charged to the game. Together they make the 21
        // stutters in the snapshot, and causes are listed by count.
        var s = Samples(120, 140, 80);
        foreach (var i in new[] { 30, 31, 70, 90 })
        {
            s[i].Stutters = 5;
            s[i].Top.Insert(0, new ProcCpu("Updater.exe", 35, 0));
        }
        s[50].Stutters = 1;   // nothing busy: the game itself
        s[10].GpuTemp = 95;

        var r = SessionAnalyzer.Analyze("Game", "game.exe", DateTime.Now, s,
            new FrameSnapshot { Frames = 16800, AvgFps = 140, Stutters = 21 }, null);

        Assert.Equal(new[] { "proc:Updater.exe", "game" }, r.Causes.Select(c => c.Key));
        Assert.Equal(20, r.Causes[0].Stutters);
        Assert.Equal(2, r.Smoothness);
        Assert.Contains("Updater", r.Headline);
        Assert.Contains(r.Findings, f => f.Level == FindingLevel.Problem);   // 95 °C
    }

    [Fact]
    public void Store_SavesLoadsDeletesAndKeepsThirty()
    {
        // SessionStore.Dir is static. A unique folder keeps runs apart, and the old value is
        // restored in finally.
        var dir = Path.Combine(Path.GetTempPath(), "lorvavo-sessions-" + Guid.NewGuid().ToString("N"));
        var saved = SessionStore.Dir;
        SessionStore.Dir = dir;
        var made = new List<SessionReport>();
        try
        {
            // The null inside FpsLine checks that gaps survive the JSON round trip.
            var one = new SessionReport
            {
                Game = "Test", Start = new DateTime(2000, 1, 1, 12, 0, 0), DurationSec = 300, Headline = "h",
                Causes = [new StutterCause { Key = "game", Label = "L", Stutters = 3 }], FpsLine = [60, null, 61]
            };
            made.Add(one);
            SessionStore.Save(one);
            var back = Assert.Single(SessionStore.Load(), x => x.Id == one.Id);
            Assert.Equal(("Test", "h", "L"), (back.Game, back.Headline, back.Causes[0].Label));
            Assert.Equal(one.FpsLine, back.FpsLine);

            SessionStore.Delete(one);
            Assert.DoesNotContain(SessionStore.Load(), x => x.Id == one.Id);

            // 31 saves against a cap of 30. made[0] was already deleted, so made[1], the earliest
            // of the 31, is the one dropped, and made[31] stays.
            for (int i = 0; i < 31; i++)
            {
                var r = new SessionReport { Game = "Cap", Start = new DateTime(2000, 1, 2).AddMinutes(i) };
                made.Add(r);
                SessionStore.Save(r);
            }
            Assert.Equal(30, Directory.GetFiles(dir, "*.json").Length);
            var ids = SessionStore.Load().Select(x => x.Id).ToHashSet();
            Assert.DoesNotContain(made[1].Id, ids);   // the oldest went
            Assert.Contains(made[31].Id, ids);
        }
        finally
        {
            SessionStore.Dir = saved;
            Directory.Delete(dir, recursive: true);
        }
    }
}
