/*
 * Turns incoming network messages on a connection into typed C# events. AttachTo registers one
 * handler per message ID; each handler reads the payload as its message type and raises the
 * matching event. Each event starts with an empty handler, so raising it needs no null check.
 */
using System;
using UnityEngine.Networking;


namespace FIX.Zendano
{
	public class ClientNetMsgHandler : INetMsgHandler
	{
		public event Action<NetMsg.HandshakeResponse> OnHandshakeResponse = (NetMsg.HandshakeResponse rsp) => { };
		public event Action<NetMsg.DebugActionResponse> OnDebugActionResponse = (NetMsg.DebugActionResponse rsp) => { };
		public event Action<NetMsg.ProtocolErrorMessage> OnProtocolError = (NetMsg.ProtocolErrorMessage msg) => { };
		public event Action<NetMsg.ScoreboardMessage> OnScoreboardData = (NetMsg.ScoreboardMessage msg) => { };
        public event Action<NetMsg.PingMessage> OnPing = (NetMsg.PingMessage msg) => { };

		/// <summary>
		/// This must be called on each connection whose messages should reach these events.
		/// </summary>
		public void AttachTo(NetworkConnection conn)
		{
			conn.RegisterHandler(NetMsg.Handshake, (NetworkMessage rcv_msg) => {
				OnHandshakeResponse(rcv_msg.ReadMessage<NetMsg.HandshakeResponse>());
			});

			conn.RegisterHandler(NetMsg.DebugAction, (NetworkMessage rcv_msg) => {
				OnDebugActionResponse(rcv_msg.ReadMessage<NetMsg.DebugActionResponse>());
			});

			conn.RegisterHandler(NetMsg.ProtocolError, (NetworkMessage rcv_msg) => {
				OnProtocolError(rcv_msg.ReadMessage<NetMsg.ProtocolErrorMessage>());
			});

			conn.RegisterHandler(NetMsg.ScoreboardData, (NetworkMessage rcv_msg) => {
				OnScoreboardData(rcv_msg.ReadMessage<NetMsg.ScoreboardMessage>());
			});

			conn.RegisterHandler(NetMsg.Ping, (NetworkMessage rcv_msg) => {
                OnPing(rcv_msg.ReadMessage<NetMsg.PingMessage>());
            });
		}
	}
}
