/*
 * Sends one UDP datagram and waits for at most one reply, returning null on timeout or socket
 * error.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Norberio.Physical.Net;

public static class UdpHelper
{
    public static async Task<byte[]> SendAndReceiveUdpAsync(string ip, int port, byte[] dataToSend, int timeoutMs)
    {
        using (var udp = new UdpClient())
        {
            // Parse runs outside the try, so a malformed address throws FormatException to the
            // caller instead of returning null.
            var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
            try
            {
                await udp.SendAsync(dataToSend, dataToSend.Length, endPoint);

                // ReceiveTimeout applies only to synchronous receives; for ReceiveAsync, the
                // timeout comes from the race against Task.Delay below.
                udp.Client.ReceiveTimeout = timeoutMs;

                var receiveTask = udp.ReceiveAsync();
                var timeoutTask = Task.Delay(timeoutMs);

                var completedTask = await Task.WhenAny(receiveTask, timeoutTask);
                if (completedTask == receiveTask)
                {
                    return receiveTask.Result.Buffer;
                }

                // On timeout the receive is left pending and is abandoned when the client is
                // disposed at the end of the using block.
                return null;
            }
            catch (SocketException)
            {
                return null;
            }
            catch
            {
                throw;
            }
        }
    }
}
