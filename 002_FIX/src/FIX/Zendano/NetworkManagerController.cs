using Aws.GameLift.Server;
using Aws.GameLift.Server.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using Debug = UnityEngine.Debug;
namespace FIX.Zendano
{
    public class NetworkManagerController : NetworkManager
    {
        #region Network 參數
        protected static bool isClient = false;
        protected static bool isServer = false;
        protected static bool isHost = false;


        public static NetworkManagerController Instance = null;
        public ServerNetMsgHandler ServerNetMsgHandler = null;
        public bool UseGameLiftLocal = false;
        public string AWSLastGameSessionID = null;
        public ClientNetMsgHandler ClientNetMsgHandler = null;

        public ConnectionWatchdog ConnWatchdog = null;

        public float ClientPauseTimeout = 5f;
        public float AWSProcessDwellTime = 24 * 3600f;
        public float AWSGameSessionTimeout = 60f;

        public string GameLiftLocalServiceURL = "http://localhost:8080";
        public string GameLiftLocalGameSessionID = "gsess-test";


        protected Dictionary<NetworkConnection, ClientState> __clientStateMap = null;

        protected ConcurrentQueue<Task> __awsCallbackQueue = null;

        protected Coroutine __gameSessionTimeoutHandle = null;

        protected Coroutine __processTimeoutHandle = null;

        protected Amazon.GameLift.AmazonGameLiftClient __awsClient = null;

        protected AWSConfig __awsConfig;

        public TimeSpan AWSOperationTimeout = TimeSpan.FromSeconds(20);

        public TimeSpan AWSRequestDelay = TimeSpan.FromSeconds(0.4);
        protected string TargetPlayerSessionID;

        public static bool IsClient { get => isClient; }

        public static bool IsServer { get => isServer; }

        public static bool IsHost { get => isHost; }

        protected bool __shouldUseConnWatchdog = false;
        #endregion


        #region 初始化
        public static bool HasActiveConnection()
        {
            foreach (var conn in NetworkServer.connections)
            {
                if (conn != null && conn.isConnected) return true;
            }
            return false;
        }
        public async void Awake()
        {
            if (NetworkManagerController.Instance)
            {
                Destroy(this.gameObject);
                return;
            }

            Instance = this;

            offlineScene = this.gameObject.scene.name;

            #region Conn Watchdog setting

            switch (Application.platform)
            {
                case RuntimePlatform.WebGLPlayer:
                    __shouldUseConnWatchdog = true;
                    break;
                default:
#if UNITY_EDITOR
                __shouldUseConnWatchdog = ProgramConfig.Singleton.Mode == ProgramConfig.ProgramMode.CLIENT;
#endif
                    break;
            }

            if (ConnWatchdog != null)
            {
                ConnWatchdog.OnSendPing += __onWatchdogSendPing;
                ConnWatchdog.OnTimeout += __onWatchdogTimeout;
            }
            #endregion


            networkAddress = ProgramConfig.Singleton.TargetAddress;
            networkPort = ProgramConfig.Singleton.TargetPort;
            maxConnections = ProgramConfig.Singleton.MaxConnections;

            switch (ProgramConfig.Singleton.Mode)
            {
                case ProgramConfig.ProgramMode.CLIENT:
                    if (ProgramConfig.Singleton.AutoConnect)
                    {
                        bool success = false;

                        try
                        {
                            if (ProgramConfig.Singleton.GameLift)
                            {
                                success = await StartClientAWSAsync();
                            }
                            else
                            {
                                success = await StartClientAsync();
                            }
                        }
                        catch (Exception e)
                        {
                            // A request the service refused fails the connect like any other.
                            Debug.LogError(e.ToString());
                        }


                        if (!success)
                        {
                            Environment.ExitCode = 1;
                            Application.Quit();//// headless mode
                        }
                    }
                    break;
                case ProgramConfig.ProgramMode.SERVER:
                    if (ProgramConfig.Singleton.GameLift)
                    {
                        try
                        {
                            var initSdkOutcome = GameLiftServerAPI.InitSDK();
                            DataManager.GameLiftServerInitialised = initSdkOutcome.Success;
                            if (initSdkOutcome.Success)
                            {
                                __awsCallbackQueue = new ConcurrentQueue<Task>();

                                var cmdArgs = Environment.GetCommandLineArgs();
                                LogParameters logParams = null;

                                for (var i = 0; i < cmdArgs.Length; ++i)
                                {
                                    if (cmdArgs[i] == "-logFile")
                                    {
                                        var logPaths = new List<string> { cmdArgs[i + 1] };
                                        logParams = new LogParameters(logPaths);
                                        break;
                                    }
                                }

                                var processParams = new ProcessParameters()
                                {
                                    OnStartGameSession = gs =>
                                    {
                                        var task = new Task(() => { OnStartGameSession(gs); });
                                        __awsCallbackQueue.Enqueue(task);
                                        task.Wait();
                                    },
                                    OnProcessTerminate = () =>
                                    {
                                        var task = new Task(() => { OnProcessTerminate(); });
                                        __awsCallbackQueue.Enqueue(task);
                                        task.Wait();
                                    },
                                    OnHealthCheck = () =>
                                    {
                                        var task = new Task<bool>(() => { return OnHealthCheck(); });
                                        __awsCallbackQueue.Enqueue(task);
                                        return task.Result;
                                    },
                                    Port = networkPort,
                                    LogParameters = logParams ?? new LogParameters()
                                };

                                var processReadyOutcome = GameLiftServerAPI.ProcessReady(processParams);

                                if (!processReadyOutcome.Success)
                                {
                                    throw new GameLiftErrorException("GameLiftServerAPI.ProcessReady", processReadyOutcome.Error);
                                }
                            }
                            else
                            {
                                throw new GameLiftErrorException("GameLiftServerAPI.InitSDK", initSdkOutcome.Error);
                            }
                        }
                        catch (GameLiftErrorException e)
                        {
                            Debug.LogError(e.ToString());
                            Environment.ExitCode = 2;
                            Application.Quit();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.ToString());
                            Environment.ExitCode = 2;
                            Application.Quit();
                        }

                    }
                    else
                    {
                        if (!StartServer())
                        {
                            Environment.ExitCode = 1;
                            Application.Quit();
                        }
                    }
                    break;
                default:
                    break;
            }

        }

        #endregion


        #region 啟動
        public async Task<bool> StartClientAsync(CancellationToken ct = default(CancellationToken))
        {
            NetworkClient client = base.StartClient();

            bool ok = false;
            var task = new Task(() => { }, ct);

            NetworkMessageDelegate msgHandler = msg =>
            {
                ok = true;
                task.RunSynchronously();
            };

            NetworkMessageDelegate errorHandler = msg =>
            {
                task.RunSynchronously();
            };

            // add message handler
            client.handlers[MsgType.Connect] += msgHandler;
            client.handlers[MsgType.Error] += errorHandler;

            // wait for op result
            await task;

            // remove op result handler
            client.handlers[MsgType.Connect] -= msgHandler;
            client.handlers[MsgType.Error] -= errorHandler;

            return ok;
        }
        #endregion

        #region AWS 啟動

        public async Task<bool> StartClientAWSAsync(CancellationToken ct = default(CancellationToken))
        {
            var proc_clock = Stopwatch.StartNew();

            Func<string, Task<bool>> try_join_gs = async (gsid) =>
            {
                try
                {
                    var rsp = await __awsClient.CreatePlayerSessionAsync(gsid, DataManager.AWSPlayerID, ct);

                    networkPort = rsp.PlayerSession.Port;
                    TargetPlayerSessionID = rsp.PlayerSession.PlayerSessionId;

                    try
                    {
                        var dnsEntry = await System.Net.Dns.GetHostEntryAsync(rsp.PlayerSession.IpAddress);
                        networkAddress = dnsEntry.HostName;
                    }
                    catch (Exception e)
                    {
                        networkAddress = rsp.PlayerSession.IpAddress;
                        Debug.LogWarning($"Reverse DNS lookup failed. Falling back to using original address.");
                    }

                    if (!await StartClientAsync())
                    {
                        return false;
                    }

                    AWSLastGameSessionID = gsid;
                    return true;
                }
                catch (Amazon.GameLift.Model.GameSessionFullException)
                {
                    return false;
                }
                catch (Amazon.GameLift.Model.InvalidRequestException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.InternalServiceException e)
                {
                    Debug.LogWarning(e.ToString());
                    return false;
                }
                catch (Amazon.GameLift.Model.NotFoundException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.TerminalRoutingStrategyException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.UnauthorizedException)
                {
                    throw;
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
            };
            Func<bool> has_think_time = () => { return proc_clock.Elapsed < AWSOperationTimeout; };
            bool req_flag = false;
            Func<Task> later_request_think = async () =>
            {
                if (req_flag) await Task.Delay(AWSRequestDelay, ct);
                else req_flag = true;
            };

            PrepGameLiftClient();

            while (has_think_time())
            {
                if (UseGameLiftLocal)
                {
                    if (await try_join_gs(GameLiftLocalGameSessionID))
                    {
                        return true;
                    }

                    continue;
                }

                {
                    string filter = "hasAvailablePlayerSessions = true";
                    if (AWSLastGameSessionID != null)
                    {
                        filter += $" AND gameSessionId <> '{AWSLastGameSessionID}'";
                    }

                    string sort = "playerSessionCount DESC";

                    Amazon.GameLift.Model.SearchGameSessionsResponse rsp = null;

                    try
                    {
                        await later_request_think();

                        rsp = await __awsClient.SearchGameSessionsAsync(new Amazon.GameLift.Model.SearchGameSessionsRequest()
                        {
                            AliasId = __awsConfig.AliasID,
                            Limit = 20,
                            FilterExpression = filter,
                            SortExpression = sort
                        }, ct);
                    }
                    catch (Amazon.GameLift.Model.InvalidRequestException)
                    {
                        throw;
                    }
                    catch (Amazon.GameLift.Model.InternalServiceException e)
                    {
                        Debug.LogWarning(e.ToString());
                        continue;
                    }
                    catch (Amazon.GameLift.Model.NotFoundException)
                    {
                        throw;
                    }
                    catch (Amazon.GameLift.Model.TerminalRoutingStrategyException)
                    {
                        throw;
                    }
                    catch (Amazon.GameLift.Model.UnauthorizedException)
                    {
                        throw;
                    }
                    catch (TaskCanceledException)
                    {
                        throw;
                    }

                    if (rsp.GameSessions.Count > 0)
                    {
                        await later_request_think();

                        if (await try_join_gs(rsp.GameSessions[0].GameSessionId))
                        {
                            return true;
                        }

                        continue;
                    }

                }


                try
                {
                    {
                        await later_request_think();

                        var rsp = await __awsClient.CreateGameSessionAsync(new Amazon.GameLift.Model.CreateGameSessionRequest()
                        {
                            AliasId = __awsConfig.AliasID,
                            CreatorId = DataManager.AWSPlayerID,
                            MaximumPlayerSessionCount = __awsConfig.MaxPlayerSessions
                        }, ct);

                        Amazon.GameLift.Model.DescribeGameSessionDetailsResponse desc_rsp = null;

                        while (has_think_time())
                        {
                            try
                            {
                                await later_request_think();
                                desc_rsp = await __awsClient.DescribeGameSessionDetailsAsync(new Amazon.GameLift.Model.DescribeGameSessionDetailsRequest()
                                {
                                    GameSessionId = rsp.GameSession.GameSessionId
                                }, ct);

                                if (desc_rsp.GameSessionDetails[0].GameSession.Status != Amazon.GameLift.GameSessionStatus.ACTIVATING)
                                {
                                    break;
                                }
                            }
                            catch (Amazon.GameLift.Model.InternalServiceException e)
                            {
                                Debug.LogWarning(e.ToString());
                            }
                        }

                        await later_request_think();

                        if (await try_join_gs(rsp.GameSession.GameSessionId))
                        {
                            return true;
                        }
                    }
                }
                catch (Amazon.GameLift.Model.ConflictException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.FleetCapacityExceededException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.IdempotentParameterMismatchException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.InvalidFleetStatusException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.InvalidRequestException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.LimitExceededException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.NotFoundException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.TerminalRoutingStrategyException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.UnauthorizedException)
                {
                    throw;
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch (Amazon.GameLift.Model.InternalServiceException e)
                {
                    Debug.LogWarning(e.ToString());
                }
            }

            return false;
        }

        public void PrepGameLiftClient()
        {
            if (__awsClient != null)
            {
                __awsClient.Dispose();
            }

            if (UseGameLiftLocal)
            {
                __awsClient = new Amazon.GameLift.AmazonGameLiftClient(ProgramConfig.AWS.ServiceCredentials, new Amazon.GameLift.AmazonGameLiftConfig()
                {
                    ReadWriteTimeout = AWSOperationTimeout,
                    Timeout = AWSOperationTimeout,
                    ServiceURL = GameLiftLocalServiceURL
                });
            }
            else
            {
                var region = AppSettings.AWSRegion;
                if (region != null)
                {
                    __awsConfig = ProgramConfig.AWS.ConfigMap[region];

                    __awsClient = new Amazon.GameLift.AmazonGameLiftClient(ProgramConfig.AWS.ServiceCredentials, new Amazon.GameLift.AmazonGameLiftConfig()
                    {
                        RegionEndpoint = __awsConfig.Region,
                        ReadWriteTimeout = AWSOperationTimeout,
                        Timeout = AWSOperationTimeout
                    });
                }
                else
                {
                    throw new Exception("AWS region not set.");
                }
            }
        }

        #endregion
        #region Unity 底層事件
        protected void Update()
        {
            if (DataManager.GameLiftServerInitialised)
            {
                if (__awsCallbackQueue != null)
                {
                    Task task;
                    while (__awsCallbackQueue.TryDequeue(out task))
                    {
                        task.RunSynchronously();
                    }
                }
            }
        }



        protected void OnApplicationQuit()
        {
            if (DataManager.GameLiftServerInitialised)
            {
                GameLiftServerAPI.ProcessEnding();
                GameLiftServerAPI.Destroy();
            }
        }
        #endregion

        #region Client event handlers

        protected void OnClientHandshake(NetMsg.HandshakeResponse rsp)
        {
            if (rsp.Accepted)
            {
                //just do it like how OnStartClient() do it
                ClientScene.AddPlayer(0);
            }
            else
            {
                Debug.LogError($"Handshake not successful: {rsp.ErrorCode.ToString()}");
                DataManager.ServerVersion = rsp.Version;
                client.connection.Disconnect();
            }
        }

        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);

            isClient = true;

            ClientNetMsgHandler = new ClientNetMsgHandler();
        }
        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            ClientNetMsgHandler.AttachTo(client.connection);
            ClientNetMsgHandler.OnHandshakeResponse += OnClientHandshake;

            if (ConnWatchdog != null)
            {
                ConnWatchdog.StartWatchdog(TimeSpan.FromMilliseconds(connectionConfig.PingTimeout), TimeSpan.FromMilliseconds(connectionConfig.DisconnectTimeout + 1500), 5);
                ClientNetMsgHandler.OnPing += __onWatchdogPingReceived;
            }


            conn.Send(NetMsg.Handshake, new NetMsg.HandshakeRequest()
            {
                ProtocolRevision = 6,
                PlayerSessionID = this.TargetPlayerSessionID
            });

        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);

            if (ProgramConfig.Singleton.BatchMode)
            {
                Application.Quit();
            }
        }

        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            base.OnClientSceneChanged(conn);

            if (isClient)
            {
                SoundManager.Instance.PlayBGM(EBGMType.Game);
            }
        }
        #endregion

        #region Mesh event handlers

        protected void __onWatchdogSendPing(Guid id)
        {
            var msg = new NetMsg.PingMessage()
            {
                ID = id.ToByteArray()
            };

            client.SendByChannel(NetMsg.Ping, msg, 2);
        }

        protected void __onWatchdogTimeout()
        {
            if (__shouldUseConnWatchdog)
            {
                Debug.LogError($"{nameof(ConnectionWatchdog)} triggered! Stopping client.");
                this.StopClient();
            }
        }

        protected void __onWatchdogPingReceived(NetMsg.PingMessage msg)
        {
            ConnWatchdog.ReportPingReceive(new Guid(msg.ID));
        }
        #endregion

        #region Server Event Handlers
        protected void OnServerHandshake(NetworkConnection conn)
        {
            ClientState client = null;
            __clientStateMap.TryGetValue(conn, out client);
            client.Handshake = true;
        }

        protected void OnServerClientAppPause(NetworkConnection conn, bool pause_state)
        {
            var client = GetClientState(conn);

            if (client != null)
            {
                if (client.AppPauseTimeoutHandle != null)
                {
                    this.StopCoroutine(client.AppPauseTimeoutHandle);
                    client.AppPauseTimeoutHandle = null;
                }

                if (pause_state)
                {
                    client.AppPauseTimeoutHandle = this.StartCoroutine(AppPauseTimeoutCoroutine(conn));
                }
            }
        }

        protected IEnumerator<WaitForSeconds> AppPauseTimeoutCoroutine(NetworkConnection conn)
        {
            yield return new WaitForSeconds(ClientPauseTimeout);
            conn.Disconnect();
        }

        public override void OnStartServer()
        {
            isServer = true;
            base.OnStartServer();
            Application.targetFrameRate = 30;

            __clientStateMap = new Dictionary<NetworkConnection, ClientState>();

            ServerNetMsgHandler = new ServerNetMsgHandler();
            ServerNetMsgHandler.OnClientHandshake += OnServerHandshake;
            ServerNetMsgHandler.OnClientAppPause += OnServerClientAppPause;
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            isServer = true;
            base.OnServerSceneChanged(sceneName);

            SoundManager.Instance.StopBGM();
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            base.OnServerConnect(conn);

            __clientStateMap.Add(conn, new ClientState());

            ServerNetMsgHandler.AttachTo(conn);

            // Debug info
            string address;
            int port;
            NetworkID networkId;
            NodeID nodeId;
            byte error;
            NetworkTransport.GetConnectionInfo(conn.hostId, conn.connectionId, out address, out port, out networkId, out nodeId, out error);
            Debug.Log($"New connection id {conn.connectionId} from [{address}]:{port}");
        }

        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (!__clientStateMap[conn].Handshake)
            {
                conn.RaiseProtocolError(new NetMsg.ProtocolErrorMessage()
                {
                    Code = NetMsg.ProtocolErrorCode.STATE_ERROR,
                    Message = "Handshake required (AddPlayer)"
                });
                return;
            }
            // Player spawn event happens here!!
            base.OnServerAddPlayer(conn, playerControllerId);

            BasePlayer basePlayer = null;

            // get controllers
            foreach (var controller in conn.playerControllers)
            {
                basePlayer = controller.gameObject.GetComponent<BasePlayer>();
            }


            BaseGameManager baseGameManager = NetworkGameManager.Instance.baseGameManager;

            // Random spawn position
            baseGameManager.playerSpawnPosition.position = baseGameManager.FindRandomSpawnPos(baseGameManager.playerMask);

            baseGameManager.AddPlayer(basePlayer);

        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            // Save client's identifier
            ClientState client = null;

            string message;

            BasePlayer basePlayer = null;

            foreach (var controller in conn.playerControllers)
            {
                basePlayer = controller.gameObject.GetComponent<BasePlayer>();
            }
            if (basePlayer != null)
            {
                BaseGameManager.Instance.RemovePlayer(basePlayer);
            }

            if (DataManager.GameLiftServerInitialised)
            {
                if (__clientStateMap.TryGetValue(conn, out client))
                {
                    if (client.Handshake && client.PlayerSessionID != null)
                    {
                        GameLiftServerAPI.RemovePlayerSession(client.PlayerSessionID);
                    }
                }
            }

            __clientStateMap.Remove(conn);

            base.OnServerDisconnect(conn);

            message = $"Disconnected id {conn.connectionId}";

            if (client != null && client.PlayerSessionID != null)
            {
                message += $" with AWS session {client.PlayerSessionID}";
            }

            Debug.Log(message);
        }

        public override void OnStopServer()
        {
            isServer = false;

            base.OnStopServer();
        }
        #endregion
        #region Client Event Handlers


        public override void OnStopClient()
        {
            isClient = false;
            base.OnStopClient();

            SoundManager.Instance.PlayBGM(EBGMType.Start);

            if (ConnWatchdog != null)
            {
                ConnWatchdog.StopWatchdog();
            }
        }
        #endregion


        #region 另外的方法
        public void Init()
        {
            isHost = false;
            isServer = false;
            isClient = false;

            ServerNetMsgHandler = null;
            ClientNetMsgHandler = null;

            __clientStateMap = null;

            TargetPlayerSessionID = null;

        }

        public ClientState GetClientState(NetworkConnection conn)
        {
            ClientState client = null;
            __clientStateMap.TryGetValue(conn, out client);
            return client;
        }

        protected IEnumerator GameSessionTimeoutCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (!HasActiveConnection())
                {
                    yield return new WaitForSeconds(AWSGameSessionTimeout);
                    if (!HasActiveConnection())
                    {
                        __terminateGameSession(0);
                        break;
                    }
                }
            }
        }

        protected IEnumerator ProcessTimeoutCoroutine()
        {
            yield return new WaitForSeconds(AWSProcessDwellTime);

            if (DataManager.GameLiftServerInitialised)
            {
                GameLiftServerAPI.UpdatePlayerSessionCreationPolicy(PlayerSessionCreationPolicy.DENY_ALL);
            }
        }

        protected void __terminateGameSession(int exit_code)
        {
            GameLiftServerAPI.TerminateGameSession();
            System.Environment.ExitCode = exit_code;
            Application.Quit();
        }
        protected void OnStartGameSession(GameSession gs)
        {
            // This method in GameLift will be called on background thread by SDK
            // We will call this myself in game update loop
            try
            {
                maxConnections = gs.MaximumPlayerSessionCount;

                if (!StartServer())
                {
                    throw new Exception("Failed to start server!");
                }
                GameLiftServerAPI.ActivateGameSession();

                __processTimeoutHandle = StartCoroutine(ProcessTimeoutCoroutine());

                __gameSessionTimeoutHandle = StartCoroutine(GameSessionTimeoutCoroutine());
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                __terminateGameSession(1);
            }
        }

        protected void OnProcessTerminate()
        {
            // This method in GameLift will be called on background thread by SDK
            // We will call this myself in game update loop
            StopServer();
            Environment.ExitCode = 0;
            Application.Quit();
        }

        protected bool OnHealthCheck()
        {
            // This method in GameLift will be called on background thread by SDK
            // We will call this myself in game update loop
            return true;
        }

        #endregion

    }
}
