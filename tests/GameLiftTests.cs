/*
 * Starts real server and client processes and checks matchmaking, handshakes and how sessions and
 * servers end. Servers started with --gamelift register their process in the fleet store, and
 * clients built by Client use the same fleet folder. Fleet and direct SessionStore.Update calls
 * edit or read that store only after GAMELIFT_STANDIN_DIR points at it. Until polls for changes
 * that the other processes make. The tests sit in the servers collection, so xUnit runs them one
 * after another within it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Aws.GameLift;
using FIX.Zendano;
using Xunit;

/// <summary>
/// Matchmaking through the GameLift stand-in: GameLift servers and clients run as the program runs
/// them, sharing one fleet folder; the test reads the fleet as the service would.
/// </summary>
[Collection("servers")]
public class GameLiftTests
{
    /// <summary>
    /// Setting the variable first makes SessionStore open this fleet's folder; the identity update
    /// returns the stored data unchanged, so it works as a read.
    /// </summary>
    static SessionStore.Data Fleet(StartRun run)
    {
        Environment.SetEnvironmentVariable("GAMELIFT_STANDIN_DIR", run.GameLiftDir);
        return SessionStore.Update(data => data);
    }

    static bool Until(Func<bool> done, int seconds = 20)
    {
        // Calls done every 200 ms until it holds or the given number of seconds has passed, and
        // reports whether it ever held.
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(200))
            if (done()) return true;
        return false;
    }

    /// <summary>
    /// The port is not awaited; callers wait for the server's fleet entry with Until instead.
    /// </summary>
    static GameServer GameLiftServer(StartRun fleet, string log) => new GameServer($"--gamelift -logFile {log}", fleet, waitForPort: false);

    static StartRun Client(StartRun fleet) => new StartRun { GameLiftDir = fleet.GameLiftDir }.AfterFirstRun();

    /// <summary>
    /// Console script for a client: wait, enter a user name, press connect, allow eight seconds for
    /// matching and the handshake, then print the screen.
    /// </summary>
    static readonly string[] Connect = { "wait 1", "type UserName Bob", "click OnBtnConnect", "wait 8", "screen" };

    [Fact]
    public void ClientsAreMatchedIntoTheSessionTheServerStartsAndLeavingEndsIt()
    {
        var fleet = new StartRun();
        var log = Path.GetTempFileName();
        using var server = GameLiftServer(fleet, log);
        // The process entry appears once the server registers; its port and log path must match
        // the ones it was started with.
        Assert.True(Until(() => Fleet(fleet).Processes.Any()));
        var process = Fleet(fleet).Processes.Single();
        Assert.Equal(server.Port, process.Port);
        Assert.Equal(new[] { log }, process.LogPaths);

        // Each client ends with quit, and its screen dump must show the game scene and a measured
        // ping.
        var (first, _) = Client(fleet).Run("", Connect.Concat(new[] { "quit" }).ToArray());
        Assert.Contains("[Game]", first);
        Assert.Matches(@"text PingText: Ping:\s+\d+ms", first);
        var (second, _) = Client(fleet).Run("", Connect.Concat(new[] { "quit" }).ToArray());
        Assert.Contains("[Game]", second);

        // Both clients were placed in the one session, which allows 16 players.
        var session = Fleet(fleet).Sessions.Single();
        Assert.Equal(16, session.Max);
        Assert.Equal(2, session.Players.Count);
        // After the clients quit, both of their player sessions turn COMPLETED.
        Assert.True(Until(() => Fleet(fleet).Sessions.Single().Players.All(p => p.Status == "COMPLETED"), 5));
        var text = File.ReadAllText(log);
        // Splitting on the phrase gives one more piece than it has occurrences, so three pieces
        // mean two handshakes.
        Assert.Equal(2, text.Split("Successful handshake").Length - 1);
        Assert.Contains("with AWS session psess-", text);

        // With nobody connected for the session timeout (60 s), the server ends its session and itself.
        Assert.True(server.Process.WaitForExit(80_000));
        // Exit code 0 and a TERMINATED session show that the server ended through its own
        // shutdown.
        Assert.Equal(0, server.Process.ExitCode);
        Assert.Equal("TERMINATED", Fleet(fleet).Sessions.Single().Status);
    }

    [Fact]
    public void AClientWithoutAReservedSessionOrWithAUsedOneIsRefused()
    {
        var fleet = new StartRun();
        using var server = GameLiftServer(fleet, Path.GetTempFileName());
        Assert.True(Until(() => Fleet(fleet).Processes.Any()));

        // The server listens once a matched client has had it start its game session.
        Client(fleet).Run("", Connect.Concat(new[] { "quit" }).ToArray());
        // This client bypasses matchmaking: the five scene-switch clicks lead to a screen where
        // the server's address and port are typed directly.
        var (direct, _) = new StartRun { GameLiftDir = fleet.GameLiftDir }.Run("-development --env=development", new[] {
            "wait 1", "click OnSceneSwitchButton", "click OnSceneSwitchButton", "click OnSceneSwitchButton", "click OnSceneSwitchButton",
            "click OnSceneSwitchButton", "wait 1", "type TargetAddr 127.0.0.1", $"type TargetPort {server.Port}", "click OnBtnConnect",
            "wait 5", "screen", "quit" });
        Assert.Contains("Handshake not successful: INVALID_PLAYER_SESSION", direct);
        // The text before the last background image line ends with the [TestStart] header, so the
        // refused client stayed on that screen.
        Assert.EndsWith("[TestStart]", direct.Substring(0, direct.LastIndexOf("\n  image BG")).TrimEnd());

        // The player session id of the client that already connected is sent again over a raw
        // connection and must be refused as well.
        var used = Fleet(fleet).Sessions.Single().Players.Single().Id;
        using var again = new WireClient(server.Port);
        again.Send(NetMsg.Handshake, new NetMsg.HandshakeRequest { ProtocolRevision = 6, PlayerSessionID = used });
        var rsp = again.Expect<NetMsg.HandshakeResponse>(NetMsg.Handshake);
        Assert.False(rsp.Accepted);
        Assert.Equal(NetMsg.HandshakeErrorCode.INVALID_PLAYER_SESSION, rsp.ErrorCode);
    }

    [Fact]
    public void WithNoRegionChosenConnectShowsTheError()
    {
        var (output, _) = new StartRun().Run("--env=development", "wait 1", "click OnBtnConnect", "wait 1", "screen", "quit");
        Assert.Contains("text ErrorMessage: Could not connect: AWS region not set.", output);
    }

    [Fact]
    public void AnAutoConnectingClientEndsWithCodeOneWhenTheServiceRefusesOrItsServerDoesNotAnswer()
    {
        var fleet = new StartRun();
        // With no server in the fleet, the auto-connecting client ends with exit code 1.
        var (_, refused) = Client(fleet).Run("-batchmode --auto-connect --gamelift", "wait 5", "quit");
        Assert.Equal(1, refused);

        // A session with room whose server does not listen.
        int port = GameServer.FreePort(), self = Environment.ProcessId;
        Fleet(fleet);
        SessionStore.Update(data =>
        {
            data.Processes.Add(new SessionStore.ProcessEntry { Id = self, Port = port, SessionId = "gsess-silent" });
            data.Sessions.Add(new SessionStore.SessionEntry { Id = "gsess-silent", Status = "ACTIVE", Max = 1, Port = port, ProcessId = self });
            return data;
        });
        var (_, unanswered) = Client(fleet).Run("-batchmode --auto-connect --gamelift", "wait 5", "quit");
        Assert.Equal(1, unanswered);
        // The client still reserved one player session in that session before it failed to reach
        // the server.
        Assert.Single(Fleet(fleet).Sessions.Single().Players);
    }

    [Fact]
    public void ASecondConnectSkipsTheLastSessionAndTheServiceCanEndAServer()
    {
        var fleet = new StartRun();
        string logA = Path.GetTempFileName(), logB = Path.GetTempFileName();
        using var a = GameLiftServer(fleet, logA);
        using var b = GameLiftServer(fleet, logB);
        Assert.True(Until(() => Fleet(fleet).Processes.Count == 2));
        // The client connects, leaves the game, disconnects and connects again; with two servers
        // the second connect goes to the other one, so both logs record a handshake.
        var (output, _) = Client(fleet).Run("", Connect.Concat(new[] {
            "click OnBtnExit", "wait 0.5", "click OnBtnDisconnect", "wait 2", "click OnBtnConnect", "wait 8", "screen", "quit" }).ToArray());
        Assert.Equal(2, output.Split("[Game]").Length - 1);
        Assert.Contains("Successful handshake", File.ReadAllText(logA));
        Assert.Contains("Successful handshake", File.ReadAllText(logB));

        Environment.SetEnvironmentVariable("GAMELIFT_STANDIN_DIR", fleet.GameLiftDir);
        // Setting Terminate on server A's entry asks it to end, and it must then exit within 10 s
        // with code 0.
        SessionStore.Update(data => data.Processes.First(p => p.Port == a.Port).Terminate = true);
        Assert.True(a.Process.WaitForExit(10_000));
        Assert.Equal(0, a.Process.ExitCode);
    }
}
