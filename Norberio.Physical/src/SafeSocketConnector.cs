/*
 * Wraps one TCP stream socket and connects it with a timeout. A single-slot semaphore serializes
 * connect calls. Each attempt races the socket connect against a delay that is cancelled by the
 * timeout or by the caller's token.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Norberio.Physical
{
    public class SafeSocketConnector : IDisposable
    {
        private readonly Socket _socket;
        private bool _connecting;
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);

        public SafeSocketConnector(AddressFamily addressFamily = AddressFamily.InterNetwork)
        {
            _socket = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
        }

        public Socket Socket => _socket;

        public async Task<bool> ConnectAsync(EndPoint remoteEndPoint, int timeoutMilliseconds = 5000, CancellationToken cancellationToken = default)
        {
            // If cancellation happens while waiting here, it throws before the try, so the finally
            // never releases a slot that was not taken.
            await _connectionLock.WaitAsync(cancellationToken);
            try
            {
                if (_socket.Connected || _connecting)
                    return true;

                _connecting = true;

                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    cts.CancelAfter(timeoutMilliseconds);

                    var connectTask = _socket.ConnectAsync(remoteEndPoint);
                    // The delay never completes by itself. It ends only when cts cancels, after
                    // timeoutMilliseconds (5000 gives 5 s) or when the caller's token fires.
                    // WhenAny returns it without throwing.
                    var completedTask = await Task.WhenAny(connectTask, Task.Delay(Timeout.Infinite, cts.Token));

                    if (completedTask == connectTask)
                    {
                        // Rethrows a connect failure such as a SocketException to the caller.
                        await connectTask; // Observa eccezioni
                        return _socket.Connected;
                    }
                    else
                    {
                        // Caller cancellation also ends here and is reported as a timeout. Close
                        // disposes the socket.
                        _socket.Close(); // Timeout o cancellazione
                        throw new TimeoutException("Connection timed out.");
                    }
                }
            }
            finally
            {
                _connecting = false;
                _connectionLock.Release();
            }
        }

        public void Dispose()
        {
            try { _socket.Dispose(); } catch { }
            _connectionLock.Dispose();
        }
    }

}
