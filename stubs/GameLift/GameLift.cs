// Stand-in for the GameLift client and server SDK (services that command other machines, not rebuilt); the session store comes in a later issue.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.GameLift.Model;
using Amazon.Runtime;

namespace Amazon.GameLift
{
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
        const string NotYet = "the GameLift stand-in's session store is not written yet";
        public AmazonGameLiftClient(AWSCredentials credentials, AmazonGameLiftConfig clientConfig) { }

        public Task<CreateGameSessionResponse> CreateGameSessionAsync(CreateGameSessionRequest request, CancellationToken cancellationToken = default)
            => throw new NotImplementedException(NotYet);
        public Task<CreatePlayerSessionResponse> CreatePlayerSessionAsync(string gameSessionId, string playerId, CancellationToken cancellationToken = default)
            => throw new NotImplementedException(NotYet);
        public Task<DescribeGameSessionDetailsResponse> DescribeGameSessionDetailsAsync(DescribeGameSessionDetailsRequest request, CancellationToken cancellationToken = default)
            => throw new NotImplementedException(NotYet);
        public Task<SearchGameSessionsResponse> SearchGameSessionsAsync(SearchGameSessionsRequest request, CancellationToken cancellationToken = default)
            => throw new NotImplementedException(NotYet);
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

    public class GameLiftServerAPI
    {
        static GenericOutcome NotYet() => throw new NotImplementedException("the GameLift stand-in's session store is not written yet");
        public static GenericOutcome InitSDK() => NotYet();
        public static GenericOutcome ProcessReady(ProcessParameters processParameters) => NotYet();
        public static GenericOutcome ProcessEnding() => NotYet();
        public static GenericOutcome ActivateGameSession() => NotYet();
        public static GenericOutcome TerminateGameSession() => NotYet();
        public static GenericOutcome AcceptPlayerSession(string playerSessionId) => NotYet();
        public static GenericOutcome RemovePlayerSession(string playerSessionId) => NotYet();
        public static GenericOutcome UpdatePlayerSessionCreationPolicy(PlayerSessionCreationPolicy playerSessionPolicy) => NotYet();
        public static GenericOutcome Destroy() => NotYet();
    }
}

namespace Aws.GameLift.Server.Model
{
    public enum PlayerSessionCreationPolicy { NOT_SET, ACCEPT_ALL, DENY_ALL }

    public class GameSession { public int MaximumPlayerSessionCount { get; set; } }
}
