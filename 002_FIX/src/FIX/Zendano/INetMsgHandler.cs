/*
 * Contract for a handler that attaches itself to one network connection.
 */
using UnityEngine.Networking;

namespace FIX.Zendano
{
    public interface INetMsgHandler
    {
        void AttachTo(NetworkConnection conn);
    }
}
