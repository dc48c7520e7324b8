/*
 * Defines the short message-type numbers and the message classes that carry handshakes, protocol
 * errors, debug actions, scoreboard data, app pause state and pings over Unity networking. Each
 * class writes its fields in Serialize and reads them back in Deserialize in exactly the same
 * order and encoding, so both sides of the connection must use the same layout. Enums travel as
 * 4-byte ints and unsigned counters as packed varints.
 */
using System;

namespace FIX.Zendano
{
    public static class NetMsg
    {
        /// <summary>
        /// Message-type numbers run consecutively from 48 to 53; each must stay distinct so a
        /// receiver can tell which class to deserialize.
        /// </summary>
        public static readonly short Handshake = 48;
        public static readonly short ProtocolError = 49;
        public static readonly short DebugAction = 50;
        public static readonly short ScoreboardData = 51;
        public static readonly short AppPause = 52;
        public static readonly short Ping = 53;

        /// <summary>
        /// Client opening message: the packed protocol revision comes first, then the session
        /// string, and Deserialize must read them in that order.
        /// </summary>
        public class HandshakeRequest : UnityEngine.Networking.MessageBase
        {
            public UInt32 ProtocolRevision;
            public string PlayerSessionID;

            public HandshakeRequest() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                // Packed encoding takes fewer bytes for small numbers, so revision 3 needs a
                // single byte rather than four.
                writer.WritePackedUInt32(ProtocolRevision);
                writer.Write(PlayerSessionID);
            }
            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                ProtocolRevision = reader.ReadPackedUInt32();
                PlayerSessionID = reader.ReadString();
            }
        }

        /// <summary>
        /// Handshake reply; Accepted and ErrorCode are sent independently, so a receiver can read
        /// both.
        /// </summary>
        public class HandshakeResponse : UnityEngine.Networking.MessageBase
        {
            public UInt32 Version;
            public bool Accepted;
            public HandshakeErrorCode ErrorCode;
            public HandshakeResponse() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.WritePackedUInt32(Version);
                writer.Write(Accepted);
                // The enum is sent as a full 4-byte int rather than packed; Deserialize casts the
                // value back without checking it, so a number outside HandshakeErrorCode still
                // produces an enum value.
                writer.Write((int)ErrorCode);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                Version = reader.ReadPackedUInt32();
                Accepted = reader.ReadBoolean();
                ErrorCode = (HandshakeErrorCode)reader.ReadInt32();
            }
        }

        public enum HandshakeErrorCode
        {
            NONE = 0,
            OUTDATED_CLIENT = 1,
            OUTDATED_SERVER = 2,
            INVALID_PLAYER_SESSION = 3,
        }

        public enum ProtocolErrorCode
        {
            UNSPECIFIED = 0,
            STATE_ERROR = 1,
        }

        /// <summary>
        /// Reports a protocol failure with a code plus free text; the field order is int code, then
        /// string.
        /// </summary>
        public class ProtocolErrorMessage : UnityEngine.Networking.MessageBase
        {
            public ProtocolErrorCode Code;
            public string Message;

            public ProtocolErrorMessage() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.Write((int)Code);
                writer.Write(Message);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                Code = (ProtocolErrorCode)reader.ReadInt32();
                Message = reader.ReadString();
            }
        }

        public enum DebugActionCode
        {
            VALIDATE_TOKEN = 0,
            LOCAL_PLAYER_KILL = 1,
            LOCAL_PLAYER_HEAL = 2,
            LOCAL_PLAYER_LEVEL_UP = 3,
            LOCAL_PLAYER_MAX_LEVEL_UP = 4,
        }

        public enum DebugResultCode
        {
            OK = 0,
            INTERNAL_ERROR = 1,
            AUTH_FAILURE = 2,
            NX_PLAYER = 3,
        }

        /// <summary>
        /// Debug command carrying a token, a request identifier and the action to run.
        /// </summary>
        public class DebugActionRequest : UnityEngine.Networking.MessageBase
        {
            public string DevToken;
            public Byte[] ReqID;
            public DebugActionCode ActionCode;

            public DebugActionRequest() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.Write(DevToken);
                // WriteBytesFull stores a length before the bytes, which is the layout
                // ReadBytesAndSize reads on the other side.
                writer.WriteBytesFull(ReqID);
                writer.Write((int)ActionCode);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                DevToken = reader.ReadString();
                ReqID = reader.ReadBytesAndSize();
                ActionCode = (DebugActionCode)reader.ReadInt32();
            }
        }

        /// <summary>
        /// Reply to DebugActionRequest; it carries a ReqID so the sender can match the reply to its
        /// request.
        /// </summary>
        public class DebugActionResponse : UnityEngine.Networking.MessageBase
        {
            public Byte[] ReqID;
            public DebugResultCode ResultCode;
            /// <summary>
            /// Starts empty so Serialize has a string to write even when no message text is set.
            /// </summary>
            public string Msg = string.Empty;

            public DebugActionResponse() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.WriteBytesFull(ReqID);
                writer.Write((int)ResultCode);
                writer.Write(Msg);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                ReqID = reader.ReadBytesAndSize();
                ResultCode = (DebugResultCode)reader.ReadInt32();
                Msg = reader.ReadString();
            }
        }

        /// <summary>
        /// Scoreboard snapshot: player count, the receiver's place and rank index, then the ranked
        /// entries.
        /// </summary>
        public class ScoreboardMessage : UnityEngine.Networking.MessageBase
        {
            public UInt32 OnlinePlayers;
            public int YourPlace;
            public int YourRankIndex;
            public ScoreData[] RankArray;

            public ScoreboardMessage() { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.WritePackedUInt32(OnlinePlayers);
                // Signed values are sent as packed unsigned ints and cast back on read, so they
                // round-trip unchanged; for example, -1 becomes 4294967295, takes five bytes, and
                // reads back as -1.
                writer.WritePackedUInt32((UInt32)YourPlace);
                writer.WritePackedUInt32((UInt32)YourRankIndex);

                // The ScoreData array is written and read through the matching helper pair in
                // GeneratedNetworkCode, which keeps both directions in step.
                Unity.GeneratedNetworkCode._WriteArrayScoreData_None(writer, RankArray);
            }
            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                OnlinePlayers = reader.ReadPackedUInt32();
                YourPlace = (int)reader.ReadPackedUInt32();
                YourRankIndex = (int)reader.ReadPackedUInt32();

                RankArray = Unity.GeneratedNetworkCode._ReadArrayScoreData_None(reader);
            }
        }

        /// <summary>
        /// Carries a single flag holding the sender's pause state.
        /// </summary>
        public class AppPauseMessage : UnityEngine.Networking.MessageBase
        {
            public bool PauseState;

            public AppPauseMessage()
            { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.Write(PauseState);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                PauseState = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Ping payload is an opaque byte identifier written with a length prefix, so the other
        /// side reads back exactly the bytes that were sent.
        /// </summary>
        public class PingMessage : UnityEngine.Networking.MessageBase
        {
            public byte[] ID;

            public PingMessage()
            { }

            public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
            {
                writer.WriteBytesFull(ID);
            }

            public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
            {
                ID = reader.ReadBytesAndSize();
            }
        }
    }
}
