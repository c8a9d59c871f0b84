/*
 * Pings a host with a fixed timeout, given in milliseconds, and reports the round-trip time.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Norberio.Physical.Net;

public class PingService
{
    private readonly int _timeout;

    public PingService(int timeout = 2000)
    {
        _timeout = timeout;
    }

    public async Task<long?> PingAsync(string host)
    {
        using (var ping = new Ping())
        {
            try
            {
                var reply = await ping.SendPingAsync(host, _timeout);
                // Null stands for any failure, whether a non-success status or a thrown exception.
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : (long?)null;
            }
            catch
            {
                return null;
            }
        }
    }
}
