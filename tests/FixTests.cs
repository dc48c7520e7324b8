/*
 * Unit checks of FIX helpers that need no engine: long option parsing, interpolators mapping
 * normalized time into a range, time normalization, and a value clamped to a range that raises
 * change and bound callbacks.
 */
using System;
using System.Collections.Generic;
using FIX;
using FIX.SpaceJumper;
using Xunit;

public class FixTests
{
    [Fact]
    public void LongOptParserReadsNamesAndValues()
    {
        // Only arguments starting with two dashes count, so -batchmode and plain are skipped. A
        // bare flag maps to null and an empty value to the empty string. Only the first equals
        // sign splits, so url keeps a=b, and the later env overrides development.
        var opts = LongOptParser.ParseLongOpts(new[] { "-batchmode", "--env=development", "--gamelift", "--token=", "--url=a=b", "plain", "--env=release" });
        Assert.Equal(new Dictionary<string, string> {
            { "env", "release" }, { "gamelift", null }, { "token", "" }, { "url", "a=b" },
        }, opts);
    }

    [Fact]
    public void InterpolatorsMapTimeIntoTheirRange()
    {
        var linear = new LinearInterpolator();
        Assert.False(linear.HasRange());
        linear.SetRange(10, 20);
        // Linear: 10 + 0.5 × (20 − 10) = 15.
        Assert.Equal(15, linear.Interpolate(0.5));
        var sine = new SineInterpolator();
        sine.SetRange(0, 1);
        // With the range 0 to 1, the sine curve gives √0.5 ≈ 0.7071 at half time, the value of
        // sin(0.5 × π/2), and exactly 1 at the end, compared to 12 decimal places.
        Assert.Equal(Math.Sqrt(0.5), sine.Interpolate(0.5), 12);
        Assert.Equal(1, sine.Interpolate(1), 12);
        // A NaN bound is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => linear.SetRange(double.NaN, 1));
        linear.UnsetRange();
        Assert.False(linear.HasRange());
    }

    [Fact]
    public void TimeNormalizerScalesByDuration()
    {
        var tn = new TimeNormalizer { Start = 2, Duration = 4 };
        // (3 − 2) / 4 = 0.25, and (8 − 2) / 4 = 1.5 shows that the result is not capped at 1.
        Assert.Equal(0.25, tn.Normalize(3));
        Assert.Equal(1.5, tn.Normalize(8));
        tn.Reset();
        // After Reset, any time normalizes to NaN.
        Assert.True(double.IsNaN(tn.Normalize(3)));
    }

    [Fact]
    public void RangedPointClampsAndRaisesItsBounds()
    {
        var p = new RangedPoint();
        var events = new List<string>();
        p.OnChange = () => events.Add("change");
        p.OnOverflow = () => events.Add("over");
        p.OnUnderflow = () => events.Add("under");
        // SetRange raises only under here; each later move raises change and then over or under
        // for the bound it hits, which gives the event order asserted below.
        p.SetRange(2, 10, 6);
        Assert.Equal(0.6, p.Ratio);
        p.Value = 50;
        Assert.True(p.AtMax);
        p.Value = -5;
        // Values outside the range clamp to it: 50 becomes the maximum and −5 becomes 2.
        Assert.Equal(2, p.Value);
        p.Maximize();
        Assert.Equal(new[] { "under", "change", "over", "change", "under", "change", "over" }, events);
    }

    [Fact]
    public void RangedPointRefusesAnEmptyRangeAndClampsOnANewOne()
    {
        var p = new RangedPoint();
        // A range whose bounds are equal is refused.
        Assert.Throws<ArgumentException>(() => p.SetRange(3, 3));
        p.SetRange(0, 10, 8);
        // Narrowing the range to 0..5 clamps the earlier value 8 down to 5.
        p.SetRange(0, 5);
        Assert.Equal(5, p.Value);
    }
}
