/*
 * Exercises the Snart library through its public calls. It covers the logger's level filter,
 * repeat folding and disposal, the logging context, the executor's thread factory and task
 * helpers, and the math, type, string and assert helpers. Each logger test builds its own logger,
 * while the executor tests both read Executors.ThreadPoolExecutorService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Snart;
using Snart.Logging;
using Snart.Threading;
using Xunit;

public class SnartTests
{
    /// <summary>
    /// Returns a fresh logger with a list that receives the text of each entry raised through
    /// OnLog, so tests compare formatted lines of the form [LEVEL]&lt;category&gt; message.
    /// </summary>
    static (Logger, List<string>) NewLogger()
    {
        var logger = new Logger();
        var lines = new List<string>();
        logger.OnLog += lt => lines.Add(lt.ToString());
        return (logger, lines);
    }

    [Fact]
    public void LoggerPassesLevelsUpToItsFilter()
    {
        var (logger, lines) = NewLogger();
        // WARN_0 is the cutoff: ERR_3 passes, INFO_0 is dropped and WARN_0 itself passes, so the
        // filter is inclusive; a null category prints as NULL.
        logger.FilterLevel = LogLevel.WARN_0;
        logger.Log("net", LogLevel.ERR_3, "lost");
        logger.Log("net", LogLevel.INFO_0, "hidden");
        logger.Log(null, LogLevel.WARN_0, "edge");
        Assert.Equal(new[] { "[ERR]<net> lost", "[WARN]<NULL> edge" }, lines);
    }

    [Fact]
    public void LoggerCollapsesRepeatsIntoOneSummaryLine()
    {
        var (logger, lines) = NewLogger();
        // Three identical entries print once; the two repeats are held back and come out as a
        // summary under the logger's own category when a different message arrives.
        for (int i = 0; i < 3; i++) logger.Log("a", LogLevel.INFO_0, "same");
        logger.Log("a", LogLevel.INFO_0, "other");
        logger.Log("a", LogLevel.INFO_0, "other");
        // After this filter change the next "other" is not folded in: the expected output shows
        // the pending one-repeat summary first and the message printed again.
        logger.FilterLevel = LogLevel.DEBUG_0;
        logger.Log("a", LogLevel.INFO_0, "other");
        Assert.Equal(new[] {
            "[INFO]<a> same",
            $"[INFO]<{logger.Category}> Last message repeated 2 times.",
            "[INFO]<a> other",
            $"[INFO]<{logger.Category}> Last message repeated 1 time.",
            "[INFO]<a> other",
        }, lines);
    }

    [Fact]
    public void DisposeFlushesThePendingSummaryThenRefusesLogs()
    {
        var (logger, lines) = NewLogger();
        logger.Log("a", LogLevel.ERR_0, "x");
        logger.Log("a", LogLevel.ERR_0, "x");
        // The second "x" was only counted, so Dispose is what prints its summary; afterwards Log
        // throws instead of dropping the entry.
        logger.Dispose();
        Assert.Equal($"[ERR]<{logger.Category}> Last message repeated 1 time.", lines.Last());
        Assert.Throws<ObjectDisposedException>(() => logger.Log("a", LogLevel.ERR_0, "y"));
    }

    [Fact]
    public void LoggingContextLogsUnderItsCategoryAndLevel()
    {
        var (logger, lines) = NewLogger();
        var ctx = new LoggingContext(logger, "ctx") { Level = LogLevel.FATAL_2 };
        ctx.Log("boom");
        Assert.Equal("[FATAL]<ctx> boom", lines.Single());
    }

    [Fact]
    public void ThreadFactoryNamesThreadsInOrderAndLeavesThemUnstarted()
    {
        var a = Executors.DefaultFactory.Spawn(() => { });
        var b = Executors.DefaultFactory.Spawn(() => { });
        // Names split on '-'; parts 0, 2 and 3 are checked, and the later thread's counter must be
        // exactly one higher.
        var na = a.Name.Split('-');
        var nb = b.Name.Split('-');
        Assert.Equal("pool", na[0]);
        Assert.Equal("thread", na[2]);
        Assert.Equal(uint.Parse(na[3]) + 1, uint.Parse(nb[3]));
        Assert.Equal(ThreadState.Unstarted, a.ThreadState);
    }

    [Fact]
    public void InvokeAllRunsEveryTaskAndInvokeAnyReturnsAFinishedOne()
    {
        var svc = Executors.ThreadPoolExecutorService;
        var results = svc.InvokeAll(new Func<int>[] { () => 1, () => 2, () => 3 });
        // A task that did not succeed maps to 0, so it fails the comparison instead of throwing
        // from Result.
        Assert.Equal(new[] { 1, 2, 3 }, results.Select(t => t.IsCompletedSuccessfully ? t.Result : 0));
        int ran = 0;
        svc.InvokeAll(new Action[] { () => Interlocked.Increment(ref ran), () => Interlocked.Increment(ref ran) });
        Assert.Equal(2, ran);

        // The slow task sleeps two seconds, so "fast" should win, and the returned task must
        // already be complete.
        var any = svc.InvokeAny(new Func<string>[] { () => { Thread.Sleep(2000); return "slow"; }, () => "fast" });
        Assert.True(any.IsCompletedSuccessfully);
        Assert.Equal("fast", any.GetAwaiter().GetResult());
    }

    [Fact]
    public void InvokeAnyThatTimesOutThrows()
    {
        var svc = Executors.ThreadPoolExecutorService;
        // IsType demands exactly TimeoutException for both the Action and Func overloads when 10
        // ms pass before the one-second sleep ends.
        Assert.IsType<TimeoutException>(Record.Exception(() => { svc.InvokeAny(new Action[] { () => Thread.Sleep(1000) }, TimeSpan.FromMilliseconds(10)); }));
        Assert.IsType<TimeoutException>(Record.Exception(() => { svc.InvokeAny(new Func<int>[] { () => { Thread.Sleep(1000); return 1; } }, TimeSpan.FromMilliseconds(10)); }));
        Assert.Throws<NotSupportedException>(() => svc.Shutdown());
    }

    [Fact]
    public void SwapExchangesTheCallersVariables()
    {
        string a = "a", b = "b";
        SnartAlgo.Swap(ref a, ref b);
        Assert.Equal(("b", "a"), (a, b));
    }

    [Fact]
    public void SnartMathClampsAndWrapsKeepingTheSign()
    {
        // Argument order is (min, max, value): -1 rises to 2, 9 drops to 5, 3 stays.
        Assert.Equal(2.0, SnartMath.Clamp(2.0, 5.0, -1.0));
        Assert.Equal(5f, SnartMath.Clamp(2f, 5f, 9f));
        Assert.Equal(3.0, SnartMath.Clamp(2.0, 5.0, 3.0));
        // -370 wraps to -10, not 350, keeping the input's sign.
        Assert.Equal(-10.0, SnartMath.WrapDegree(-370.0));
        Assert.Equal(Math.PI, SnartMath.ToRadian(180.0), 12);
        Assert.Equal(90.0, SnartMath.ToDegree(Math.PI / 2), 9);
        Assert.False(SnartMath.IsFinite(double.NaN));
        Assert.False(SnartMath.IsFinite(float.PositiveInfinity));
        Assert.True(SnartMath.IsFinite(1.5));
    }

    [Fact]
    public void SnartTypeAcceptsOnlyExactBoxedTypes()
    {
        // Only the listed types convert: float widens to double, ushort to ulong, char to long,
        // while int and sbyte give null.
        Assert.Equal(2.5, SnartType.EmbraceFloat(2.5f));
        Assert.Null(SnartType.EmbraceFloat(2));
        Assert.Equal(7UL, SnartType.EmbraceUnsigned((ushort)7));
        Assert.Null(SnartType.EmbraceUnsigned(7));
        Assert.Equal(65L, SnartType.EmbraceSigned('A'));
        Assert.Null(SnartType.EmbraceSigned((sbyte)1));
    }

    [Fact]
    public void IndentRepeatsTheTab()
    {
        // Without a second argument the unit is a tab; a count of 0 gives an empty string.
        Assert.Equal("\t\t\t", SnartString.Indent(3));
        Assert.Equal("", SnartString.Indent(0, "  "));
        Assert.Equal("....", SnartString.Indent(2, ".."));
    }

    [Fact]
    public void RuntimeAssertThrowsWithTheTypeName()
    {
        // The message is built from the type argument's name, here String; a message passed in
        // replaces it.
        var x = Assert.Throws<SnartAssertException>(() => RuntimeAssert.NotNull<string>(null));
        Assert.Equal("String != null", x.Message);
        RuntimeAssert.NotNull("ok");
        Assert.Equal("given", Assert.Throws<SnartAssertException>(() => RuntimeAssert.Null(5, "given")).Message);
        RuntimeAssert.Null<object>(null);
    }
}
