/*
 * Runs the built program as a dedicated server, as a menu client and as a batch client, and checks
 * its networking from outside. WireClient writes frames made of a 2-byte type, a 4-byte length and
 * the payload, and reads replies back in the same layout. GameServer launches a server process on
 * a free port, gathers its stdout and stderr into one buffer, and waits until the port accepts
 * connections. The tests drive handshakes, pings, pauses and debug actions through WireClient.
 * They then assert on the replies, on whether the server closed the socket, and on the server's
 * log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FIX.Zendano;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// A game server run as the program runs it, and a client speaking the game's protocol to it over
/// the stand-in's frames (type, length, payload) on this machine.
/// </summary>
sealed class WireClient : IDisposable
{
    readonly TcpClient socket;
    readonly NetworkStream stream;
    readonly BinaryReader reader;

    public WireClient(int port)
    {
        // The 10 s receive timeout keeps a blocked read in Expect from hanging a test when the
        // server stays silent.
        socket = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10_000 };
        stream = socket.GetStream();
        reader = new BinaryReader(stream);
    }

    public void Send(short type, MessageBase msg)
    {
        var writer = new NetworkWriter();
        msg.Serialize(writer);
        SendRaw(type, writer.ToArray());
    }

    public void SendRaw(short type, byte[] payload)
    {
        // Frame layout is the type as 2 bytes, then the payload length as 4 bytes, then the
        // payload, each in BitConverter's native byte order.
        stream.Write(BitConverter.GetBytes(type));
        stream.Write(BitConverter.GetBytes(payload.Length));
        stream.Write(payload);
    }

    // The next message of the given type; others (the scene, scoreboards) pass by.
    public T Expect<T>(short type) where T : MessageBase, new()
    {
        // The clock is checked only between frames, so a wait inside one read is bounded by the
        // socket's ReceiveTimeout instead. A frame of another type is read in full before it is
        // skipped, which keeps the stream aligned on frame boundaries.
        for (var clock = Stopwatch.StartNew(); ; )
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(15)) throw new TimeoutException("no message " + type);
            short t = reader.ReadInt16();
            var payload = reader.ReadBytes(reader.ReadInt32());
            if (t != type) continue;
            var msg = new T();
            msg.Deserialize(new NetworkReader(payload));
            return msg;
        }
    }

    // Whether the server closed the connection within the time, reading past what it still sends.
    public bool ClosedWithin(int ms)
    {
        // Lowering the timeout to ms makes a silent but open socket surface as a timed-out
        // IOException, which counts as open. End of stream or any other socket error counts as
        // closed. If frames keep arriving for the whole ms, the loop ends and the socket counts as
        // open.
        socket.ReceiveTimeout = ms;
        try
        {
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < ms; )
            {
                reader.ReadInt16();
                reader.ReadBytes(reader.ReadInt32());
            }
            return false;
        }
        catch (EndOfStreamException) { return true; }
        catch (IOException x) when (x.InnerException is SocketException s && s.SocketErrorCode != SocketError.TimedOut) { return true; }
        catch (IOException) { return false; }
    }

    /// <summary>
    /// Revision 6 is the one the server accepts; the refusal test tries 5 and 7 around it.
    /// </summary>
    public NetMsg.HandshakeResponse Handshake(uint revision = 6)
    {
        Send(NetMsg.Handshake, new NetMsg.HandshakeRequest { ProtocolRevision = revision });
        return Expect<NetMsg.HandshakeResponse>(NetMsg.Handshake);
    }

    /// <summary>
    /// AddPlayer's payload is a 2-byte zero written by hand, with no message class behind it.
    /// </summary>
    public void AddPlayer() => SendRaw(MsgType.AddPlayer, BitConverter.GetBytes((short)0));

    public void Dispose() => socket.Close();
}

sealed class GameServer : IDisposable
{
    /// <summary>
    /// The port is chosen when the field initialises, before the constructor launches the process
    /// with it.
    /// </summary>
    public readonly int Port = FreePort();
    readonly Process process;
    readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

    public GameServer(string options = "", StartRun run = null, bool waitForPort = true)
    {
        // With these --spawn values, the ranking tests expect four players online once one client
        // joins.
        process = (run ?? new StartRun()).Launch($"-batchmode --mode=server --port={Port} --spawn=30,30,4,4,2,3 {options}");
        // Both handlers run on other threads, so every append and the Output getter lock the same
        // builder.
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!waitForPort) return;
        // Polls every 200 ms for up to 30 s until a connection to the port succeeds, then allows
        // the server 1.5 s more before returning. On timeout, the exception carries the collected
        // log.
        for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(200))
            try { using var probe = new TcpClient("127.0.0.1", Port); Thread.Sleep(1500); return; } catch (SocketException) { }
        throw new TimeoutException(Output);
    }

    /// <summary>
    /// Binding port 0 lets the OS choose a free loopback port, which is read and then released.
    /// </summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public string Output { get { lock (output) return output.ToString(); } }
    public Process Process => process;

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, not just the top process.
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}

// The tests that run servers take turns, so their timings do not fight over the machine.
[CollectionDefinition("servers", DisableParallelization = true)]
public class ServersCollection { }

[Collection("servers")]
public class OnlineTests
{
    /// <summary>
    /// Five quick clicks of the hidden switch, with waits around them, take the start menu to
    /// TestStart. Tests that use this also pass -development.
    /// </summary>
    static readonly string[] ToTestStart = { "wait 1", "click OnSceneSwitchButton", "click OnSceneSwitchButton",
        "click OnSceneSwitchButton", "click OnSceneSwitchButton", "click OnSceneSwitchButton", "wait 1" };

    [Fact]
    public void ADedicatedServerPlaysItsWorldAndRanksAHandshakenClient()
    {
        using var server = new GameServer();
        using (var client = new WireClient(server.Port))
        {
            Assert.True(client.Handshake().Accepted);
            client.AddPlayer();
            var board = client.Expect<NetMsg.ScoreboardMessage>(NetMsg.ScoreboardData);
            // A board sent between the handshake and the added player does not count that player yet.
            if (board.YourPlace == -1) board = client.Expect<NetMsg.ScoreboardMessage>(NetMsg.ScoreboardData);
            // Three bots fill the world's total of three before the player joins.
            Assert.Equal(4u, board.OnlinePlayers);
            Assert.InRange(board.YourPlace, 1, 4);
            Assert.Equal(4, board.RankArray.Length);
            // Each consecutive pair of entries must be in non-increasing score order.
            Assert.True(board.RankArray.Zip(board.RankArray.Skip(1)).All(p => p.First.Score >= p.Second.Score));
        }
        // Gives the server time to log the disconnect that disposing the client caused.
        Thread.Sleep(1000);
        // The first accepted connection is logged with id 1.
        Assert.Contains("New connection id 1 from [127.0.0.1]", server.Output);
        Assert.Contains("Successful handshake from", server.Output);
        Assert.Contains("Disconnected id 1", server.Output);
        Assert.DoesNotContain("Exception", server.Output);
    }

    [Fact]
    public void AServerOnATakenPortEndsWithCodeOne()
    {
        // Holding the port on all interfaces makes the server's own bind fail.
        var taken = new TcpListener(IPAddress.Any, GameServer.FreePort());
        taken.Start();
        try
        {
            // Run returns the output and the exit code; a failed bind must end the process with 1.
            var (output, code) = new StartRun().Run($"-batchmode --mode=server --port={((IPEndPoint)taken.LocalEndpoint).Port}");
            Assert.Equal(1, code);
        }
        finally { taken.Stop(); }
    }

    [Fact]
    public void ADirectClientJoinsSeesTheBoardAndPingAndLeavesThroughTheMenu()
    {
        using var server = new GameServer();
        var (output, _) = new StartRun().Run("-development --env=development", ToTestStart.Concat(new[] {
            "type UserName Bob", "type TargetAddr 127.0.0.1", $"type TargetPort {server.Port}", "click OnBtnConnect",
            "wait 3", "screen", "click OnBtnExit", "wait 0.5", "click OnBtnDisconnect", "wait 2", "screen", "quit" }).ToArray());
        // Splitting on the TestStart header puts the in-game dump in screens[0] and the dump taken
        // after returning to the menu in screens[1].
        var screens = output.Replace("\r", "").Split("[TestStart]");
        Assert.Contains("[Game]", screens[0]);
        // The count includes this client and the three bots.
        Assert.Contains("text TextUserCnt: 4\n", screens[0]);
        Assert.Matches(@"text PingText: Ping:\s+\d+ms", screens[0]);
        Assert.Matches(@"text TextScore0: \d+", screens[0]);
        // An empty error message after leaving means the disconnect is not reported as a failure.
        Assert.Contains("text ErrorMessage: \n", screens[1]);
        Assert.DoesNotContain("Exception", output);
        Thread.Sleep(500);
        Assert.Contains("Successful handshake", server.Output);
        Assert.Contains("Disconnected id 1", server.Output);
    }

    [Fact]
    public void AClientHearsTheGameMusicInTheGameAndTheStartMusicAgainAfterAndTheServerNone()
    {
        using var server = new GameServer();
        var (output, _) = new StartRun().Run("-development --env=development", ToTestStart.Concat(new[] {
            "type TargetAddr 127.0.0.1", $"type TargetPort {server.Port}", "click OnBtnConnect", "wait 3",
            "click OnBtnExit", "wait 0.5", "click OnBtnDisconnect", "wait 2", "quit" }).ToArray());
        // Keeps only the music lines, in order: start music first, game music second, start music
        // again last.
        var music = output.Split('\n').Where(l => l.StartsWith("Sound: BGM")).Select(l => l.Trim()).ToArray();
        Assert.Equal("Sound: BGM_StartScene", music.First());
        Assert.StartsWith("Sound: BGM_GameScene", music[1]);
        Assert.Equal("Sound: BGM_StartScene", music.Last());
        // The batch server logs no sound at all.
        Assert.DoesNotContain("Sound:", server.Output);
    }

    [Fact]
    public void ConnectingWhereNothingListensShowsTheErrorAndKeepsTheMenu()
    {
        // Nothing listens on a freshly freed port, so the connect attempt must end in a timeout
        // message within the one-second wait.
        var (output, _) = new StartRun().Run("-development --env=development", ToTestStart.Concat(new[] {
            "type TargetAddr 127.0.0.1", $"type TargetPort {GameServer.FreePort()}", "click OnBtnConnect", "wait 1", "screen", "quit" }).ToArray());
        Assert.Contains("text ErrorMessage: Could not connect: timeout", output);
        // The last TestStart dump has no disabled control, so the menu is usable again after the
        // failure.
        Assert.DoesNotContain("(not interactable)", output.Substring(output.LastIndexOf("[TestStart]")));
    }

    [Fact]
    public void TheMenuStartsAServerOnItsBindPort()
    {
        int port = GameServer.FreePort();
        // Launch returns a live process whose standard input accepts the same commands that Run
        // takes.
        var process = new StartRun().Launch("-development --env=development");
        try
        {
            foreach (var line in ToTestStart.Concat(new[] { $"type BindPort {port}", "click OnBtnServerStart" })) process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            // Eight seconds for the menu to switch and the server to bind before a raw client
            // connects.
            Thread.Sleep(8000);
            using var client = new WireClient(port);
            Assert.True(client.Handshake().Accepted);
        }
        finally { process.Kill(true); }
    }

    [Fact]
    public void TheHandshakeRefusesOtherRevisionsAndAPlayerBeforeIt()
    {
        using var server = new GameServer();
        using (var old = new WireClient(server.Port))
        {
            // A revision below 6 is refused as an outdated client, and one above 6 as an outdated
            // server.
            var rsp = old.Handshake(5);
            Assert.False(rsp.Accepted);
            Assert.Equal(NetMsg.HandshakeErrorCode.OUTDATED_CLIENT, rsp.ErrorCode);
        }
        using (var newer = new WireClient(server.Port))
            Assert.Equal(NetMsg.HandshakeErrorCode.OUTDATED_SERVER, newer.Handshake(7).ErrorCode);
        using (var early = new WireClient(server.Port))
        {
            // Adding a player before any handshake draws a state error, after which the server
            // must close the socket.
            early.AddPlayer();
            Assert.Equal(NetMsg.ProtocolErrorCode.STATE_ERROR, early.Expect<NetMsg.ProtocolErrorMessage>(NetMsg.ProtocolError).Code);
            Assert.True(early.ClosedWithin(3000));
        }
    }

    [Fact]
    public void PingsAreEchoedAndTheTenthTooFastOneCutsTheClientOff()
    {
        using var server = new GameServer();
        using var patient = new WireClient(server.Port);
        using var hasty = new WireClient(server.Port);
        var id = Guid.NewGuid().ToByteArray();
        // All pings share one ID, so the echo read below may answer any of them. What matters is
        // that this socket stays open.
        for (int i = 0; i < 10; i++) patient.Send(NetMsg.Ping, new NetMsg.PingMessage { ID = id });
        Thread.Sleep(300);
        // Nine strikes are forgiven by a ping that waits its turn, which is echoed.
        patient.Send(NetMsg.Ping, new NetMsg.PingMessage { ID = id });
        Assert.Equal(id, patient.Expect<NetMsg.PingMessage>(NetMsg.Ping).ID);
        Assert.False(patient.ClosedWithin(500));

        // Eleven pings with no pause: this connection must be closed within 3 s.
        for (int i = 0; i < 11; i++) hasty.Send(NetMsg.Ping, new NetMsg.PingMessage { ID = id });
        Assert.True(hasty.ClosedWithin(3000));
    }

    [Fact]
    public void AClientPausedPastTheTimeoutIsCutOffAndOneThatResumesIsKept()
    {
        using var server = new GameServer();
        using var paused = new WireClient(server.Port);
        using var resumed = new WireClient(server.Port);
        paused.Handshake();
        resumed.Handshake();
        // Both clients report a pause, and only one reports resuming 2 s later. The other must be
        // closed within 6 more seconds, while the resumed one stays open.
        paused.Send(NetMsg.AppPause, new NetMsg.AppPauseMessage { PauseState = true });
        resumed.Send(NetMsg.AppPause, new NetMsg.AppPauseMessage { PauseState = true });
        Thread.Sleep(2000);
        resumed.Send(NetMsg.AppPause, new NetMsg.AppPauseMessage { PauseState = false });
        Assert.True(paused.ClosedWithin(6000));
        Assert.False(resumed.ClosedWithin(1000));
    }

    /// <summary>
    /// Sends one debug request with a fresh request ID and returns the result code of the next
    /// debug reply.
    /// </summary>
    static NetMsg.DebugResultCode Debug(WireClient client, string token, NetMsg.DebugActionCode action)
    {
        client.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest { DevToken = token, ReqID = Guid.NewGuid().ToByteArray(), ActionCode = action });
        return client.Expect<NetMsg.DebugActionResponse>(NetMsg.DebugAction).ResultCode;
    }

    [Fact]
    public void DebugActionsNeedTheServersTokenAndRepeatedFailuresCutTheClientOff()
    {
        using (var open = new GameServer())
        using (var client = new WireClient(open.Port))
        {
            client.Handshake();
            client.AddPlayer();
            // A server started without --dev-token refuses even a null token.
            Assert.Equal(NetMsg.DebugResultCode.AUTH_FAILURE, Debug(client, null, NetMsg.DebugActionCode.VALIDATE_TOKEN));
        }
        using var server = new GameServer("--dev-token=T");
        using var dev = new WireClient(server.Port);
        dev.Handshake();
        // The correct token, sent before AddPlayer, is answered with no-player.
        Assert.Equal(NetMsg.DebugResultCode.NX_PLAYER, Debug(dev, "T", NetMsg.DebugActionCode.VALIDATE_TOKEN));
        dev.AddPlayer();
        // Half a second for the player to be added before the actions that act on it.
        Thread.Sleep(500);
        foreach (var action in new[] { NetMsg.DebugActionCode.VALIDATE_TOKEN, NetMsg.DebugActionCode.LOCAL_PLAYER_LEVEL_UP,
            NetMsg.DebugActionCode.LOCAL_PLAYER_MAX_LEVEL_UP, NetMsg.DebugActionCode.LOCAL_PLAYER_HEAL, NetMsg.DebugActionCode.LOCAL_PLAYER_KILL })
            Assert.Equal(NetMsg.DebugResultCode.OK, Debug(dev, "T", action));
        // Nine wrong tokens are each answered with AUTH_FAILURE. The tenth is sent without reading
        // a reply, and the server must then close the socket.
        for (int i = 0; i < 9; i++) Assert.Equal(NetMsg.DebugResultCode.AUTH_FAILURE, Debug(dev, "wrong", NetMsg.DebugActionCode.VALIDATE_TOKEN));
        dev.Send(NetMsg.DebugAction, new NetMsg.DebugActionRequest { DevToken = "wrong", ReqID = new byte[16] });
        Assert.True(dev.ClosedWithin(3000));
    }

    [Fact]
    public void TheMenusArrowCombinationOpensTheDebugScreenWithTheToken()
    {
        using var server = new GameServer("--dev-token=T");
        // Each of the ten arrow presses is followed by 0.1 s. They are sent while the in-game menu
        // opened by Exit is showing.
        var keys = "LRRLLRLRLR".Select(k => k == 'L' ? "key LeftArrow" : "key RightArrow").SelectMany(k => new[] { k, "wait 0.1" });
        var (output, _) = new StartRun().Run("-development --env=development --dev-token=T", ToTestStart.Concat(new[] {
            "type TargetAddr 127.0.0.1", $"type TargetPort {server.Port}", "click OnBtnConnect", "wait 3", "click OnBtnExit", "wait 0.5" })
            .Concat(keys).Concat(new[] { "wait 0.5", "screen", "quit" }).ToArray());
        Assert.Contains("[GameDebug]", output);
        // The debug screen's token field is filled from the client's own --dev-token.
        Assert.Contains("input DevToken: T", output);
    }

    [Fact]
    public void ABatchClientConnectsOnItsOwnEndsWithItsConnectionAndFailsWithCodeOne()
    {
        // With nothing listening, an auto-connecting batch client exits with code 1.
        var (_, failed) = new StartRun().Run($"-batchmode --mode=client --auto-connect --address=127.0.0.1 --port={GameServer.FreePort()}");
        Assert.Equal(1, failed);

        // Not in a using block: the server is disposed mid-test so the client's exit code can be
        // checked once its connection ends.
        var server = new GameServer();
        var client = new StartRun().Launch($"-batchmode --mode=client --auto-connect --address=127.0.0.1 --port={server.Port}");
        // Polls the server log every 200 ms for up to 20 s.
        for (var clock = Stopwatch.StartNew(); !server.Output.Contains("Successful handshake") && clock.Elapsed.TotalSeconds < 20;) Thread.Sleep(200);
        Assert.Contains("Successful handshake", server.Output);
        Assert.False(client.HasExited);
        server.Dispose();
        Assert.True(client.WaitForExit(20_000));
        Assert.Equal(0, client.ExitCode);
    }
}
