/*
 * Exercises SystemCheck's demo list, SMBIOS memory parsing and GPU judgements with hand-built
 * inputs. The Demo test flips the static Features.All flag and restores it in finally, because
 * that state is shared by every test in the process. The SMBIOS test builds a raw table from the
 * Structure, Word and DWord helpers, puts an 8-byte header carrying the table length in front, and
 * checks which type 17 entries become MemoryModule records. The GPU tests pair an integrated chip
 * with one discrete card to show that only the discrete card is judged.
 */
using System.Text;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class SystemCheckTests
{
    [Fact]
    public void Demo_ShowsDiskAndVramSamplesOnlyWithAllFeatures()
    {
        try
        {
            Features.All = false;
            var ids = SystemCheck.Demo().Select(c => c.Id).ToList();
            Assert.Contains("hz-1", ids);
            Assert.DoesNotContain("game-hdd", ids);
            Assert.DoesNotContain("vram", ids);

            Features.All = true;
            ids = SystemCheck.Demo().Select(c => c.Id).ToList();
            Assert.Contains("game-hdd", ids);
            Assert.Contains("vram", ids);
        }
        finally { Features.All = false; }
    }

    /// <summary>One SMBIOS structure: formatted part (type, length, handle, fields) then its strings.</summary>
    private static byte[] Structure(byte type, int length, Action<byte[]> fields, params string[] strings)
    {
        // The formatted area is zero-filled to its declared length, so any field the lambda leaves
        // alone reads as zero.
        var f = new byte[length];
        f[0] = type; f[1] = (byte)length;
        fields(f);
        // Each string ends in a NUL and the set ends in one more; with no strings the structure
        // still ends in two NULs, which is what marks its end.
        var s = strings.Length == 0 ? new byte[] { 0, 0 }
              : Encoding.ASCII.GetBytes(string.Concat(strings.Select(x => x + "\0")) + "\0");
        return f.Concat(s).ToArray();
    }

    private static void Word(byte[] f, int o, int v) => BitConverter.GetBytes((ushort)v).CopyTo(f, o);
    private static void DWord(byte[] f, int o, uint v) => BitConverter.GetBytes(v).CopyTo(f, o);

    [Fact]
    public void Smbios_ReadsInstalledType17Modules()
    {
        var table = new List<byte>();
        var bios = Structure(0, 0x12, _ => { }, "American Megatrends", "1.0");
        table.AddRange(bios);
        // DDR5, 16 GB, rated 6000, running at 4800, part number padded with spaces.
        var ddr5 = Structure(17, 0x28, f => { Word(f, 0x0C, 16384); f[0x12] = 0x22; Word(f, 0x15, 6000); f[0x1A] = 2; Word(f, 0x20, 4800); },
            "DIMM_A1", "F5-6000J3038F16G    ");
        table.AddRange(ddr5);
        // Empty slot.
        var empty = Structure(17, 0x28, f => { f[0x12] = 0x22; });
        table.AddRange(empty);
        // DDR4, 32 GB through Extended Size, speeds through the extended DWORDs.
        table.AddRange(Structure(17, 0x5C, f =>
        {
            // 0x7FFF in the Size word defers to the Extended Size DWORD at 0x1C, here 32768 MB;
            // memory type 0x1A is DDR4, as 0x22 is DDR5 above.
            Word(f, 0x0C, 0x7FFF); DWord(f, 0x1C, 32768); f[0x12] = 0x1A;
            // 0xFFFF in the speed words at 0x15 and 0x20 sends the reader to the DWORDs at 0x54
            // and 0x58, giving rated 3600 and configured 3200.
            Word(f, 0x15, 0xFFFF); DWord(f, 0x54, 3600); Word(f, 0x20, 0xFFFF); DWord(f, 0x58, 3200);
        }));
        table.AddRange(Structure(127, 4, _ => { }));
        // After End-of-Table: never read.
        table.AddRange(Structure(17, 0x28, f => { Word(f, 0x0C, 8192); f[0x12] = 0x1A; }));

        // Four header bytes, then the table length as a DWORD, so table data starts at offset 8.
        var raw = new byte[] { 0, 3, 4, 0 }.Concat(BitConverter.GetBytes((uint)table.Count)).Concat(table).ToArray();
        var m = Smbios.ParseMemoryModules(raw);

        // The empty slot (size 0) and the entry after End-of-Table are dropped, and the DDR5 part
        // number loses its trailing spaces.
        Assert.Equal(2, m.Count);
        Assert.Equal(new MemoryModule(16384, 4800, 6000, "DDR5", "F5-6000J3038F16G"), m[0]);
        Assert.Equal(new MemoryModule(32768, 3200, 3600, "DDR4", ""), m[1]);

        // A buffer cut inside the DDR4 module keeps the first and stops without throwing.
        int cut = 8 + bios.Length + ddr5.Length + empty.Length + 10;
        // cut covers the 8 header bytes, the first three structures and 10 bytes into the DDR4
        // structure, so only the DDR5 module is complete.
        Assert.Single(Smbios.ParseMemoryModules(raw[..cut]));
    }

    /// <summary>
    /// gb is shifted left by 30 to give bytes, so 16 means 16 GiB.
    /// </summary>
    private static GpuInfo Gpu(string name, bool integrated, ulong gb, DateTime? date = null, string vendor = "NVIDIA") =>
        new() { Name = name, Integrated = integrated, MemoryBytes = gb << 30, DriverDate = date, Vendor = vendor };

    [Theory]
    [InlineData(0, null)]
    [InlineData(3, CheckStatus.Problem)]
    [InlineData(6, CheckStatus.Warning)]
    [InlineData(8, CheckStatus.Ok)]
    public void VideoMemory_JudgesTheLargestDiscreteCard(int gb, CheckStatus? expected)
    {
        // The integrated chip's large shared figure must not count.
        var gpus = new List<GpuInfo> { Gpu("Intel(R) UHD Graphics 770", true, 16, vendor: "Intel"), Gpu("NVIDIA GeForce GTX 1650", false, (ulong)gb) };
        var r = SystemCheck.VideoMemory(gpus).ToList();
        // A 0 GB discrete card produces no check at all; otherwise 3 GB is a Problem, 6 a Warning
        // and 8 Ok.
        if (expected == null) Assert.Empty(r);
        else Assert.Equal(expected, Assert.Single(r).Status);
    }

    [Theory]
    [InlineData(300, CheckStatus.Warning)]
    [InlineData(30, CheckStatus.Ok)]
    [InlineData(null, CheckStatus.Info)]
    public void Driver_JudgesTheDiscreteCardsDriverAge(int? daysOld, CheckStatus expected)
    {
        // The integrated chip's old driver is ignored while a discrete card exists.
        var gpus = new List<GpuInfo>
        {
            Gpu("Intel(R) UHD Graphics 770", true, 0, DateTime.Today.AddDays(-1000), "Intel"),
            Gpu("NVIDIA GeForce RTX 4070", false, 12, daysOld is int d ? DateTime.Today.AddDays(-d) : null),
        };
        // A missing driver date gives Info, 30 days gives Ok and 300 days a Warning.
        var r = SystemCheck.Driver(gpus);
        Assert.Equal(expected, r.Status);
        if (expected == CheckStatus.Warning)
        {
            // For the 300-day case the title must contain 10 and the link must be the driver page
            // for the discrete card's vendor.
            Assert.Contains("10", r.Title);
            Assert.Equal("https://www.nvidia.com/en-us/drivers/", r.Link);
        }
    }
}
