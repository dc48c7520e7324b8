/*
 * Registers server-side handlers on a single client connection. The handlers cover the handshake,
 * debug actions, protocol errors (which disconnect), app pause notices (raised through
 * OnClientAppPause) and pings. Each handler looks up that connection's ClientState through
 * NetworkManagerController.Instance, which keeps the ping timing, strike counts, player session id
 * and taint flag. A handshake is accepted only for protocol revision 6, plus a valid player
 * session when the GameLift server is initialised, and only then is OnClientHandshake raised.
 * AttachTo has to be called for each connection before its messages arrive.
 */
using Snart;
using UnityEngine;
using UnityEngine.Networking;

using System;

namespace FIX.Zendano
{
    public class ServerNetMsgHandler : INetMsgHandler
    {
        /// <summary>
        /// 핸드세이크가 정상 수신되었을 때 호출된다.
        /// </summary>
        public event Action<NetworkConnection> OnClientHandshake = (conn) => { };

        /// <summary>
        /// SmartDevice 등에서 앱 중단 상태가 변경되었을 때 호출된다.
        /// </summary>
        public event Action<NetworkConnection, Boolean> OnClientAppPause = (conn, pause_state) => { };

        /// <summary>
        /// Handlers are registered on the given connection, so they apply only to messages arriving
        /// on it.
        /// </summary>
        public void AttachTo(NetworkConnection conn)
        {
            conn.RegisterHandler(NetMsg.Handshake, OnMsgClientHandshake);
            conn.RegisterHandler(NetMsg.DebugAction, OnMsgDebugAction);
            // A protocol error ends the connection at once, with no reply.
            conn.RegisterHandler(NetMsg.ProtocolError,
                (NetworkMessage rcv_msg) =>
                {
                    rcv_msg.conn.Disconnect();
                });
            conn.RegisterHandler(NetMsg.AppPause,
                (NetworkMessage rcv_msg) =>
                {
                    var req = rcv_msg.ReadMessage<NetMsg.AppPauseMessage>();
                    OnClientAppPause(rcv_msg.conn, req.PauseState);
                }
            );
            // Rate-limits pings. A ping arriving less than 100ms after the previous one earns a
            // strike and gets no reply, and the tenth strike in a row disconnects. For example,
            // pinging every 50ms gets the first ping echoed, then strikes 1 to 10, and a
            // disconnect on the tenth. A ping at least 100ms after the previous one resets the
            // strikes and is echoed.
            conn.RegisterHandler(NetMsg.Ping,
                (NetworkMessage rcv_msg) =>
                {
                    var req = rcv_msg.ReadMessage<NetMsg.PingMessage>();
                    var nm = NetworkManagerController.Instance;
                    var cs = nm.GetClientState(rcv_msg.conn);
                    // Uses the shared DataManager clock, not frame time, to measure the gap
                    // between pings.
                    TimeSpan now = DataManager.Clock.Elapsed;

                    if(cs.LastPing.HasValue)
                    {
                        // 핑이 너무 많은 경우,
                        if (now - cs.LastPing.Value < TimeSpan.FromMilliseconds(100))
                        {
                            ++cs.ExcessivePingStrike;
                            // 습관적으로 핑을 많이 보낸다면, 로그인을 끊어버린다.
                            if (cs.ExcessivePingStrike >= 10u)
                            {
                                Debug.LogWarning("Too many pings! Dropping connection ...");
                                rcv_msg.conn.Disconnect();
                                return;
                            }

                            // The time is recorded even for a rejected ping, so the next gap is
                            // measured from this ping and not from the last one answered.
                            cs.LastPing = now;
                            return;
                        }
                    }

                    cs.LastPing = now;
                    cs.ExcessivePingStrike = 0;

                    // Sends the received message back unchanged on channel 2.
                    rcv_msg.conn.SendByChannel(NetMsg.Ping, req, 2);
                }
            );
        }

        public void OnMsgClientHandshake(NetworkMessage rcv_msg)
        {
            var req = rcv_msg.ReadMessage<NetMsg.HandshakeRequest>();
            var nm = NetworkManagerController.Instance;
            var cs = nm.GetClientState(rcv_msg.conn);
            // The revision must equal 6 exactly. A client on revision 5 gets OUTDATED_CLIENT, and
            // one on revision 7 gets OUTDATED_SERVER.
            if (req.ProtocolRevision == 6u)
            {
                // GameLift 서버를 사용이라면, PlayerSession 꺼내오기.
                if (DataManager.GameLiftServerInitialised)
                {
                    // A null session id is rejected without calling AcceptPlayerSession. A
                    // rejection only replies and logs: the connection stays open, no session id is
                    // stored and OnClientHandshake is not raised.
                    if (req.PlayerSessionID == null ||
                        !Aws.GameLift.Server.GameLiftServerAPI.AcceptPlayerSession(req.PlayerSessionID).Success)
                    {
                        rcv_msg.conn.Send(NetMsg.Handshake,
                            new NetMsg.HandshakeResponse()
                            {
                                Version = 6u,
                                Accepted = false,
                                ErrorCode = NetMsg.HandshakeErrorCode.INVALID_PLAYER_SESSION
                            });

                        string debug_msg = string.Format(
                            "Invalid handshake from {0}: INVALID_PLAYER_SESSION ({1})",
                            rcv_msg.conn.connectionId,
                            req.PlayerSessionID ?? string.Empty
                        );
                        Debug.Log(debug_msg);
                        return;
                    }
                }

                rcv_msg.conn.Send(NetMsg.Handshake,
                    new NetMsg.HandshakeResponse()
                    {
                        Version = 6u,
                        Accepted = true,
                        ErrorCode = NetMsg.HandshakeErrorCode.NONE
                    });

                string debug_msg2 = string.Format(
                    "Successful handshake from {0}"
                    , rcv_msg.conn
                );

                if (DataManager.GameLiftServerInitialised)
                    debug_msg2 += string.Format(" with AWS session {0}", req.PlayerSessionID);

                Debug.Log(debug_msg2);

                // Stored even without GameLift, in which case it is whatever id the client sent,
                // possibly null.
                cs.PlayerSessionID = req.PlayerSessionID;

                // Raised last, after the acceptance has been sent and the session id stored, so
                // subscribers see a completed handshake.
                OnClientHandshake(rcv_msg.conn);
            }
            else 
            {
                // A revision mismatch is answered but not logged, and the connection is not
                // closed.
                rcv_msg.conn.Send(NetMsg.Handshake,
                    new NetMsg.HandshakeResponse()
                    {
                        Version = 6u,
                        Accepted = false,
                        ErrorCode = (req.ProtocolRevision < 6u)
                                    ? NetMsg.HandshakeErrorCode.OUTDATED_CLIENT
                                    : NetMsg.HandshakeErrorCode.OUTDATED_SERVER
                    });
            }
        }

        /// <summary>
        /// A null server token rejects every request. Each failed check adds an admin strike:
        /// before the limit the client gets AUTH_FAILURE, and at the limit it is disconnected with
        /// no reply. A correct token clears the strikes, marks the state Tainted, and then applies
        /// the action to the player tied to this connection.
        /// </summary>
        public void OnMsgDebugAction(NetworkMessage rcv_msg)
        {
            var req = rcv_msg.ReadMessage<NetMsg.DebugActionRequest>();
            ClientState state = NetworkManagerController.Instance.GetClientState(rcv_msg.conn);
            BasePlayer protagonist = null;

            try
            {
                var rep = new NetMsg.DebugActionResponse() { ReqID = req.ReqID };

                RuntimeAssert.NotNull(state, null);
                if (DataManager.DevToken == null || DataManager.DevToken != req.DevToken)
                {
                    state.AddAdminStrike();
                    if (state.MaxAdminStrikeReached())
                        rcv_msg.conn.Disconnect(); // 허가되지 않은 사용자가 지속적으로 시도한 경우에 kick!
                    else
                    {
                        rep.ResultCode = NetMsg.DebugResultCode.AUTH_FAILURE;
                        rcv_msg.conn.Send(NetMsg.DebugAction, rep);
                    }

                    return;
                }

                state.ClearAdminStrike();
                state.Tainted = true; // 가비지도 매우 중요한 정보가 담기게 된다. 따라서, 해당 유저가 서버에서 벗어난 것과 상관없이 유지되어야.

                // If no player is tied to the connection, the reply is NX_PLAYER and no action
                // runs.
                protagonist = ChanzioUtils.GetAssociatePlayer(rcv_msg.conn);
                if (protagonist == null)
                {
                    rep.ResultCode = NetMsg.DebugResultCode.NX_PLAYER;
                }
                else
                {
                    // An action code not listed here leaves ResultCode unset, but a reply is still
                    // sent.
                    switch (req.ActionCode)
                    {
                        case NetMsg.DebugActionCode.VALIDATE_TOKEN:
                            {
                                rep.ResultCode = NetMsg.DebugResultCode.OK;
                            }
                            break;

                        case NetMsg.DebugActionCode.LOCAL_PLAYER_KILL:
                            {
                                // The kill is dealt as damage equal to the player's MaxHP, with no
                                // source.
                                protagonist.TakeDamage(null, protagonist.MaxHP);
                                rep.ResultCode = NetMsg.DebugResultCode.OK;
                            }
                            break;

                        case NetMsg.DebugActionCode.LOCAL_PLAYER_HEAL:
                            {
                                protagonist.Heal(1f, 1f);
                                rep.ResultCode = NetMsg.DebugResultCode.OK;
                            }
                            break;

                        case NetMsg.DebugActionCode.LOCAL_PLAYER_LEVEL_UP:
                            {
                                if(protagonist.experience.Level < protagonist.experience.MaxLevel)
                                {
                                    // Adds only the experience still missing for the current
                                    // level. For example, a level that needs 100 with 40 already
                                    // earned gets 60 more.
                                    protagonist.experience.AddExp(protagonist.experience.GetLevelUpExp(protagonist.experience.Level) - protagonist.experience.Exp);
                                }

                                rep.ResultCode = NetMsg.DebugResultCode.OK;
                            }
                            break;

                        case NetMsg.DebugActionCode.LOCAL_PLAYER_MAX_LEVEL_UP:
                            {
                                // OK is set before any experience is added. If AddExp throws, the
                                // catch block sends INTERNAL_ERROR in its place.
                                rep.ResultCode = NetMsg.DebugResultCode.OK;

                                if (protagonist.experience.Level < protagonist.experience.MaxLevel)
                                {
                                    protagonist.experience.AddExp(protagonist.experience.GetLevelUpExp(protagonist.experience.Level) - protagonist.experience.Exp);

                                    // The iteration count comes from the Level after the first
                                    // top-up, while each pass re-reads Level for the amount. For
                                    // example, Level 4 with MaxLevel 10 runs six passes, each
                                    // adding the full requirement of the level current at that
                                    // pass.
                                    for (int i = protagonist.experience.Level; i < protagonist.experience.MaxLevel; ++i)
                                    {
                                        protagonist.experience.AddExp(protagonist.experience.GetLevelUpExp(protagonist.experience.Level));
                                    }
                                }
                            }
                            break;
                    }
                }

                // The one reply for every path that gets past the token check, whether OK or
                // NX_PLAYER.
                rcv_msg.conn.Send(NetMsg.DebugAction, rep);
            }
            catch (Exception e)
            {
                // Any exception in the handler is answered with INTERNAL_ERROR carrying the full
                // exception text and the original ReqID, and the text also goes to standard error.
                string exception_msg = e.ToString();
                var rep = new NetMsg.DebugActionResponse()
                {
                    ReqID = req.ReqID,
                    ResultCode = NetMsg.DebugResultCode.INTERNAL_ERROR,
                    Msg = exception_msg,
                };
                Console.Error.WriteLine(exception_msg);

                rcv_msg.conn.Send(NetMsg.DebugAction, rep);
            }
        }
    }
}
