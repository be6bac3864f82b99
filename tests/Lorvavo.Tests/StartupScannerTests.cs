/*
 * Checks that StartupScanner.ExtractExe takes the program path out of a startup command, for
 * quoted paths, unquoted paths with spaces, environment variables and .exe inside a folder name,
 * and returns null for blank input or commands naming no .exe.
 */
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class StartupScannerTests
{
    [Theory]
    [InlineData(@"""C:\Program Files\Steam\steam.exe"" -silent", @"C:\Program Files\Steam\steam.exe")]
    [InlineData(@"C:\Program Files\Discord App\Update.exe --processStart Discord.exe", @"C:\Program Files\Discord App\Update.exe")]
    [InlineData(@"C:\Tools\my.exe.d\agent.EXE", @"C:\Tools\my.exe.d\agent.EXE")]
    [InlineData(@"%LORVAVO_TEST_DIR%\OneDrive.exe /background", @"C:\Users\Ana\AppData\Local\OneDrive.exe")]
    [InlineData(@"rundll32 shell32.dll,Control_RunDLL", null)]
    [InlineData(@"""""", null)]
    [InlineData("   ", null)]
    public void ExtractExe_finds_the_program_of_a_startup_command(string command, string? expected)
    {
        // Set before every case so the expanded path is fixed.
        Environment.SetEnvironmentVariable("LORVAVO_TEST_DIR", @"C:\Users\Ana\AppData\Local");
        Assert.Equal(expected, StartupScanner.ExtractExe(command));
    }
}
