// Stand-in for UnityEngine.Ping: an ICMP echo through .NET's Ping, finished on a pool thread; one with no reply never finishes.
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        readonly System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
        volatile bool done;
        public string ip { get; }
        public int time { get; private set; } = -1;
        public bool isDone => done;

        public Ping(string address)
        {
            ip = address;
            Task.Run(async () =>
            {
                try
                {
                    var reply = await ping.SendPingAsync(address, 5000).ConfigureAwait(false);
                    if (reply.Status != System.Net.NetworkInformation.IPStatus.Success) return;
                    time = (int)reply.RoundtripTime;
                    done = true;
                }
                catch (System.Net.NetworkInformation.PingException) { }
            });
        }

        public void DestroyPing() => ping.Dispose();
    }
}
