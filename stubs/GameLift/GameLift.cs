// Stand-in for the GameLift client and server SDK (services that command other machines, not rebuilt): both share their state through a file in one folder on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Amazon.GameLift.Model;
using Amazon.Runtime;
using Aws.GameLift;

namespace Aws.GameLift
{
    // The fleet as this machine sees it: the server processes that reported ready, their game
    // sessions and the player sessions reserved in them, kept in $GAMELIFT_STANDIN_DIR/store.json
    // (by default a folder under the temp folder) and changed under an exclusive lock.
    internal static class SessionStore
    {
        internal class PlayerEntry { public string Id { get; set; } public string PlayerId { get; set; } public string Status { get; set; } }

        internal class SessionEntry
        {
            public string Id { get; set; }
            public string Status { get; set; }
            public int Max { get; set; }
            public int Port { get; set; }
            public int ProcessId { get; set; }
            public string Policy { get; set; } = "ACCEPT_ALL";
            public List<PlayerEntry> Players { get; set; } = new List<PlayerEntry>();
            [System.Text.Json.Serialization.JsonIgnore] public int Taken => Players.Count(p => p.Status != "COMPLETED");
            [System.Text.Json.Serialization.JsonIgnore] public bool Open => Status == "ACTIVE" && Policy == "ACCEPT_ALL" && Taken < Max;
        }

        internal class ProcessEntry
        {
            public int Id { get; set; }
            public int Port { get; set; }
            public List<string> LogPaths { get; set; } = new List<string>();
            public string SessionId { get; set; }
            // Set by the service's side (a person or a test) to ask the process to end.
            public bool Terminate { get; set; }
        }

        internal class Data
        {
            public List<ProcessEntry> Processes { get; set; } = new List<ProcessEntry>();
            public List<SessionEntry> Sessions { get; set; } = new List<SessionEntry>();
        }

        internal static string Folder => Environment.GetEnvironmentVariable("GAMELIFT_STANDIN_DIR")
            ?? Path.Combine(Path.GetTempPath(), "gamelift-standin");

        internal static T Update<T>(Func<Data, T> change)
        {
            Directory.CreateDirectory(Folder);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var file = new FileStream(Path.Combine(Folder, "store.json"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    var data = file.Length == 0 ? new Data() : JsonSerializer.Deserialize<Data>(file);
                    // Processes that ended leave the fleet, and their game sessions end with them.
                    data.Processes.RemoveAll(p => !Alive(p.Id));
                    foreach (var ended in data.Sessions.Where(x => !data.Processes.Any(p => p.SessionId == x.Id))) ended.Status = "TERMINATED";
                    var result = change(data);
                    file.SetLength(0);
                    JsonSerializer.Serialize(file, data, new JsonSerializerOptions { WriteIndented = true });
                    return result;
                }
                catch (IOException) when (attempt < 500) { Thread.Sleep(10); }
            }
        }

        static bool Alive(int pid)
        {
            try { return !System.Diagnostics.Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }
    }
}

namespace Amazon.GameLift
{
    /// <summary>
    /// Only ACTIVATING and ACTIVE are defined as constants here, while GameLift's status class also
    /// has TERMINATING, TERMINATED and ERROR; other statuses from the store come in through the
    /// constructor.
    /// </summary>
    public class GameSessionStatus : ConstantClass
    {
        public static readonly GameSessionStatus ACTIVATING = new GameSessionStatus("ACTIVATING");
        public static readonly GameSessionStatus ACTIVE = new GameSessionStatus("ACTIVE");
        public GameSessionStatus(string value) : base(value) { }
    }

    public class AmazonGameLiftConfig
    {
        public RegionEndpoint RegionEndpoint { get; set; }
        public TimeSpan? ReadWriteTimeout { get; set; }
        public TimeSpan? Timeout { get; set; }
        public string ServiceURL { get; set; }
    }

    public class AmazonGameLiftClient : IDisposable
    {
        /// <summary>
        /// The credentials and config are ignored and nothing is contacted, unlike the AWS SDK
        /// client, which uses them to sign and send each request to the GameLift service; here
        /// every call works on the local store.
        /// </summary>
        public AmazonGameLiftClient(AWSCredentials credentials, AmazonGameLiftConfig clientConfig) { }

        // A session of a ready process that has none yet; it is ACTIVATING until that process activates it.
        public Task<CreateGameSessionResponse> CreateGameSessionAsync(CreateGameSessionRequest request, CancellationToken cancellationToken = default)
            => Task.Run(() => SessionStore.Update(data =>
            {
                // AliasId and CreatorId are ignored in this stub, unlike GameLift, which resolves
                // the alias to the fleet where it places the session.
                var process = data.Processes.FirstOrDefault(p => p.SessionId == null && !p.Terminate)
                    ?? throw new FleetCapacityExceededException("No server process is free.");
                var session = new SessionStore.SessionEntry {
                    Id = "gsess-" + Guid.NewGuid(), Status = "ACTIVATING", Max = request.MaximumPlayerSessionCount,
                    Port = process.Port, ProcessId = process.Id,
                };
                process.SessionId = session.Id;
                data.Sessions.Add(session);
                return new CreateGameSessionResponse { GameSession = new GameSession { GameSessionId = session.Id, Status = new GameSessionStatus(session.Status) } };
            }), cancellationToken);

        public Task<CreatePlayerSessionResponse> CreatePlayerSessionAsync(string gameSessionId, string playerId, CancellationToken cancellationToken = default)
            => Task.Run(() => SessionStore.Update(data =>
            {
                var session = data.Sessions.FirstOrDefault(x => x.Id == gameSessionId) ?? throw new NotFoundException("No game session " + gameSessionId);
                if (session.Status != "ACTIVE") throw new InvalidRequestException("The game session is " + session.Status);
                if (!session.Open) throw new GameSessionFullException("The game session " + gameSessionId + " takes no more players.");
                var player = new SessionStore.PlayerEntry { Id = "psess-" + Guid.NewGuid(), PlayerId = playerId, Status = "RESERVED" };
                session.Players.Add(player);
                return new CreatePlayerSessionResponse { PlayerSession = new PlayerSession { PlayerSessionId = player.Id, IpAddress = "127.0.0.1", Port = session.Port } };
            }), cancellationToken);

        public Task<DescribeGameSessionDetailsResponse> DescribeGameSessionDetailsAsync(DescribeGameSessionDetailsRequest request, CancellationToken cancellationToken = default)
            => Task.Run(() => SessionStore.Update(data =>
            {
                var session = data.Sessions.FirstOrDefault(x => x.Id == request.GameSessionId) ?? throw new NotFoundException("No game session " + request.GameSessionId);
                var rsp = new DescribeGameSessionDetailsResponse();
                rsp.GameSessionDetails.Add(new GameSessionDetail { GameSession = new GameSession { GameSessionId = session.Id, Status = new GameSessionStatus(session.Status) } });
                return rsp;
            }), cancellationToken);

        // The filter the game uses: sessions with room, less the one named by gameSessionId <> '...';
        // the most players first.
        public Task<SearchGameSessionsResponse> SearchGameSessionsAsync(SearchGameSessionsRequest request, CancellationToken cancellationToken = default)
            => Task.Run(() => SessionStore.Update(data =>
            {
                // Only a gameSessionId <> clause is read, and SortExpression and AliasId are
                // ignored, unlike GameLift, which evaluates the whole filter and sort expressions.
                var skip = Regex.Match(request.FilterExpression ?? "", @"gameSessionId <> '([^']*)'").Groups[1].Value;
                var rsp = new SearchGameSessionsResponse();
                rsp.GameSessions.AddRange(data.Sessions.Where(x => x.Open && x.Id != skip).OrderByDescending(x => x.Taken).Take(request.Limit)
                    .Select(x => new GameSession { GameSessionId = x.Id, Status = new GameSessionStatus(x.Status) }));
                return rsp;
            }), cancellationToken);

        public void Dispose() { }
    }
}

namespace Amazon.GameLift.Model
{
    public class AmazonGameLiftException : Exception { public AmazonGameLiftException(string message) : base(message) { } }
    public class ConflictException : AmazonGameLiftException { public ConflictException(string m) : base(m) { } }
    public class FleetCapacityExceededException : AmazonGameLiftException { public FleetCapacityExceededException(string m) : base(m) { } }
    public class GameSessionFullException : AmazonGameLiftException { public GameSessionFullException(string m) : base(m) { } }
    public class IdempotentParameterMismatchException : AmazonGameLiftException { public IdempotentParameterMismatchException(string m) : base(m) { } }
    public class InternalServiceException : AmazonGameLiftException { public InternalServiceException(string m) : base(m) { } }
    public class InvalidFleetStatusException : AmazonGameLiftException { public InvalidFleetStatusException(string m) : base(m) { } }
    public class InvalidRequestException : AmazonGameLiftException { public InvalidRequestException(string m) : base(m) { } }
    public class LimitExceededException : AmazonGameLiftException { public LimitExceededException(string m) : base(m) { } }
    public class NotFoundException : AmazonGameLiftException { public NotFoundException(string m) : base(m) { } }
    public class TerminalRoutingStrategyException : AmazonGameLiftException { public TerminalRoutingStrategyException(string m) : base(m) { } }
    public class UnauthorizedException : AmazonGameLiftException { public UnauthorizedException(string m) : base(m) { } }

    public class GameSession
    {
        public string GameSessionId { get; set; }
        public GameSessionStatus Status { get; set; }
    }

    public class GameSessionDetail { public GameSession GameSession { get; set; } }

    public class PlayerSession
    {
        public string PlayerSessionId { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
    }

    public class CreateGameSessionRequest
    {
        public string AliasId { get; set; }
        public string CreatorId { get; set; }
        public int MaximumPlayerSessionCount { get; set; }
    }

    public class CreateGameSessionResponse { public GameSession GameSession { get; set; } }
    public class CreatePlayerSessionResponse { public PlayerSession PlayerSession { get; set; } }
    public class DescribeGameSessionDetailsRequest { public string GameSessionId { get; set; } }
    public class DescribeGameSessionDetailsResponse { public List<GameSessionDetail> GameSessionDetails { get; set; } = new List<GameSessionDetail>(); }

    public class SearchGameSessionsRequest
    {
        public string AliasId { get; set; }
        public string FilterExpression { get; set; }
        public string SortExpression { get; set; }
        public int Limit { get; set; }
    }

    public class SearchGameSessionsResponse { public List<GameSession> GameSessions { get; set; } = new List<GameSession>(); }
}

namespace Aws.GameLift
{
    public class GameLiftError
    {
        public string ErrorName { get; set; }
        public string ErrorMessage { get; set; }
        public override string ToString() => ErrorName + ": " + ErrorMessage;
    }

    public class GenericOutcome
    {
        public GenericOutcome(GameLiftError error) { Error = error; }
        public GameLiftError Error { get; }
        public bool Success => Error == null;
    }
}

namespace Aws.GameLift.Server
{
    using Aws.GameLift.Server.Model;

    public delegate void OnStartGameSessionDelegate(GameSession gameSession);
    public delegate void OnProcessTerminateDelegate();
    public delegate bool OnHealthCheckDelegate();

    public class LogParameters
    {
        public List<string> LogPaths { get; }
        public LogParameters() : this(new List<string>()) { }
        public LogParameters(List<string> logPaths) { LogPaths = logPaths; }
    }

    public class ProcessParameters
    {
        public OnStartGameSessionDelegate OnStartGameSession { get; set; }
        public OnProcessTerminateDelegate OnProcessTerminate { get; set; }
        public OnHealthCheckDelegate OnHealthCheck { get; set; }
        public int Port { get; set; }
        public LogParameters LogParameters { get; set; }
    }

    // The server SDK for this process: it reports ready, and a thread of its own calls the process's
    // callbacks when the store gives it a game session or asks it to end.
    public class GameLiftServerAPI
    {
        static readonly GenericOutcome Ok = new GenericOutcome(null);
        static int Me => Environment.ProcessId;
        static volatile bool running;

        static GenericOutcome Fail(string name, string message) => new GenericOutcome(new GameLiftError { ErrorName = name, ErrorMessage = message });

        static GenericOutcome InSession(Action<SessionStore.SessionEntry> change) => SessionStore.Update(data =>
        {
            var process = data.Processes.FirstOrDefault(p => p.Id == Me);
            var session = data.Sessions.FirstOrDefault(s => s.Id == process?.SessionId);
            if (session == null) return Fail("NoGameSession", "This process has no game session.");
            change(session);
            return Ok;
        });

        /// <summary>
        /// InitSDK does nothing and always succeeds in this stub, unlike the server SDK, which
        /// connects to the local GameLift agent and fails when it can't.
        /// </summary>
        public static GenericOutcome InitSDK() => Ok;

        public static GenericOutcome ProcessReady(ProcessParameters processParameters)
        {
            var logPaths = processParameters.LogParameters?.LogPaths ?? new List<string>();
            SessionStore.Update(data =>
            {
                data.Processes.RemoveAll(p => p.Id == Me);
                data.Processes.Add(new SessionStore.ProcessEntry { Id = Me, Port = processParameters.Port, LogPaths = logPaths });
                return 0;
            });
            UnityEngine.Debug.Log($"GameLift: process {Me} ready on port {processParameters.Port}, logs [{string.Join(", ", logPaths)}]");
            running = true;
            new Thread(() =>
            {
                string started = null;
                var health = System.Diagnostics.Stopwatch.StartNew();
                while (running)
                {
                    Thread.Sleep(200);
                    var (session, max, terminate) = SessionStore.Update(data =>
                    {
                        var process = data.Processes.FirstOrDefault(p => p.Id == Me);
                        var s = data.Sessions.FirstOrDefault(x => x.Id == process?.SessionId);
                        return (s?.Id, s?.Max ?? 0, process?.Terminate ?? false);
                    });
                    if (terminate) { processParameters.OnProcessTerminate(); return; }
                    if (session != null && session != started)
                    {
                        started = session;
                        // The session handed to the callback carries only its player limit in this
                        // stub, unlike the server SDK's, which also gives the session's ID,
                        // address, port and properties.
                        processParameters.OnStartGameSession(new Model.GameSession { MaximumPlayerSessionCount = max });
                    }
                    if (health.Elapsed > TimeSpan.FromMinutes(1)) { processParameters.OnHealthCheck(); health.Restart(); }
                }
            }) { IsBackground = true }.Start();
            return Ok;
        }

        public static GenericOutcome ProcessEnding()
        {
            running = false;
            return SessionStore.Update(data => { data.Processes.RemoveAll(p => p.Id == Me); return Ok; });
        }

        public static GenericOutcome ActivateGameSession() => InSession(s => s.Status = "ACTIVE");

        public static GenericOutcome TerminateGameSession() => SessionStore.Update(data =>
        {
            var process = data.Processes.FirstOrDefault(p => p.Id == Me);
            foreach (var s in data.Sessions.Where(s => s.Id == process?.SessionId)) s.Status = "TERMINATED";
            if (process != null) process.SessionId = null;
            return Ok;
        });

        // Only a player session reserved in this process's game session, and only once.
        public static GenericOutcome AcceptPlayerSession(string playerSessionId)
        {
            bool accepted = false;
            var outcome = InSession(s =>
            {
                var player = s.Players.FirstOrDefault(p => p.Id == playerSessionId && p.Status == "RESERVED");
                if (player != null) { player.Status = "ACTIVE"; accepted = true; }
            });
            return outcome.Success && !accepted ? Fail("InvalidPlayerSession", "No reserved player session " + playerSessionId) : outcome;
        }

        public static GenericOutcome RemovePlayerSession(string playerSessionId)
            => InSession(s => { foreach (var p in s.Players.Where(p => p.Id == playerSessionId)) p.Status = "COMPLETED"; });

        public static GenericOutcome UpdatePlayerSessionCreationPolicy(PlayerSessionCreationPolicy playerSessionPolicy)
            => InSession(s => s.Policy = playerSessionPolicy.ToString());

        public static GenericOutcome Destroy()
        {
            running = false;
            return Ok;
        }
    }
}

namespace Aws.GameLift.Server.Model
{
    public enum PlayerSessionCreationPolicy { NOT_SET, ACCEPT_ALL, DENY_ALL }

    public class GameSession { public int MaximumPlayerSessionCount { get; set; } }
}
