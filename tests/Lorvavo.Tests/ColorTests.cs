using Lorvavo.Models;
using Lorvavo.Services;

namespace Lorvavo.Tests;

public class ColorTests
{
    [Fact]
    public void DefaultValuesGiveTheIdentityRamp()
    {
        var ramp = ColorTuning.BuildRamp(new ColorValues(), null);
        Assert.Equal(768, ramp.Length);
        for (int i = 0; i < 768; i++) Assert.Equal((i % 256) * 257, ramp[i]);
    }

    [Fact]
    public void DefaultValuesKeepTheDisplaysOwnRamp()
    {
        // A calibrated (non-linear) original must come back unchanged.
        var orig = new ushort[768];
        for (int i = 0; i < 768; i++) orig[i] = (ushort)(Math.Pow(i % 256 / 255.0, 1.1) * 60000 + i / 256 * 100);
        Assert.Equal(orig, ColorTuning.BuildRamp(new ColorValues(), orig));
    }

    [Fact]
    public void LowerTemperatureLowersBlueAndKeepsRed()
    {
        var ramp = ColorTuning.BuildRamp(new ColorValues { Temperature = 4000 }, null);
        ushort red = ramp[255], green = ramp[511], blue = ramp[767];
        Assert.Equal(65535, red);
        Assert.True(blue < green && green < red);
        Assert.True(ramp[512 + 128] < 128 * 257);
    }

    [Theory]
    [InlineData(10.0, 3.0)]
    [InlineData(0.05, 0.3)]
    public void GammaIsClampedToItsBounds(double asked, double bound)
    {
        Assert.Equal(ColorTuning.BuildRamp(new ColorValues { Gamma = bound }, null),
                     ColorTuning.BuildRamp(new ColorValues { Gamma = asked }, null));
        // Gamma above 1 lifts the midtones, below 1 darkens them.
        var mid = ColorTuning.BuildRamp(new ColorValues { Gamma = asked }, null)[128];
        Assert.Equal(asked > 1, mid > 128 * 257);
    }

    [Fact]
    public void PresetsResolveToFreshValuesAndOnlyNaturalChangesNothing()
    {
        foreach (var name in ColorPresets.BuiltIn)
        {
            var v = ColorPresets.Get(name);
            Assert.NotNull(v);
            Assert.Equal(name == ColorPresets.Natural, v.IsDefault);
        }
        Assert.Null(ColorPresets.Get(ColorPresets.Custom));
        Assert.Null(ColorPresets.Get("Valorant"));

        ColorPresets.Get(ColorPresets.Competitive)!.Gamma = 2;
        Assert.Equal(1.18, ColorPresets.Get(ColorPresets.Competitive)!.Gamma);

        // Night needs only the ramp, Vibrant also the saturation matrix.
        var night = ColorPresets.Get(ColorPresets.Night)!;
        Assert.True(night.NeedsRamp && !night.NeedsMatrix);
        Assert.True(ColorPresets.Get(ColorPresets.Vibrant)!.NeedsMatrix);
    }
}
