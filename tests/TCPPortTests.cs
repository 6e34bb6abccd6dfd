/*
 * Exercises TCPPort over a real loopback TCP connection. Connect wraps the client socket and hands
 * back the accepted socket as the peer. Tests push bytes from that peer and use WaitFor to poll
 * until they reach the port, since they arrive asynchronously. They pin down what the code shows
 * for framing on Read, timeouts on Read and ReadByte, input discard, open state, the constructor
 * check and the Log trace. The Log trace test swaps Console.Out, so it runs in a collection with
 * parallel runs turned off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Normevio;
using Xunit;

namespace Normevio.Tests
{
    /// <summary>
    /// Tests that swap Console.Out run in this collection, never beside the others.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    /// <summary>
    /// Each TCPPort here wraps a client socket connected on loopback; the accepted socket is its peer.
    /// </summary>
    public class TCPPortTests
    {
        internal static TCPPort Connect(out Socket peer)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // before connecting.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            peer = listener.AcceptSocket();
            // Only one connection is needed, so the listener stops once the peer is accepted.
            listener.Stop();
            return new TCPPort(client);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Fails the test if the condition is still false after 5000 ms, instead of hanging.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        [Fact]
        public void WriteSendsExactlyTheGivenRange()
        {
            TCPPort port = Connect(out Socket peer);
            port.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 2, 3);
            // Closing the port first makes the peer's Receive return 0 after the data, which ends
            // the loop below.
            port.Close();

            byte[] received = new byte[16];
            int total = 0, n;
            while ((n = peer.Receive(received, total, received.Length - total, SocketFlags.None)) > 0)
                total += n;
            Assert.Equal(new byte[] { 3, 4, 5 }, received[..total]);
            peer.Close();
        }

        [Fact]
        public void ReadDropsTheLeadingByteOfAnAckFrameOnly()
        {
            TCPPort port = Connect(out Socket peer);
            byte[] data = new byte[8];

            peer.Send(new byte[] { 0x40, 0x06, 1, 2, 3, 4, 5, 0x0A });
            WaitFor(() => port.BytesToRead == 8);
            // A frame starting 0x40, 0x06 comes back as 7 bytes without the 0x40; the next frame
            // has 0x07 second, and all 8 of its bytes come back unchanged.
            Assert.Equal(7, port.Read(data, 0, 8));
            // The byte at index 7 is left stale.
            Assert.Equal(new byte[] { 0x06, 1, 2, 3, 4, 5, 0x0A, 0x0A }, data);

            byte[] other = { 0x40, 0x07, 1, 2, 3, 4, 5, 0x0A };
            peer.Send(other);
            WaitFor(() => port.BytesToRead == 8);
            Assert.Equal(8, port.Read(data, 0, 8));
            Assert.Equal(other, data);

            // A silent peer ends Read after ReadTimeout instead of blocking it for ever.
            Stopwatch watch = Stopwatch.StartNew();
            // Read runs on a task so its duration can be measured and bounded by WaitFor; the task
            // wraps the failure, hence InnerException.
            Task<int> silent = Task.Run(() => port.Read(data, 0, 8));
            WaitFor(() => silent.IsCompleted);
            Assert.True(watch.ElapsedMilliseconds >= 1500, "timed out after " + watch.ElapsedMilliseconds + " ms");
            Assert.IsType<IOException>(silent.Exception.InnerException);
            port.Close();
            peer.Close();
        }

        [Fact]
        public void ReadByteReturnsBytesInOrderThenTimesOut()
        {
            TCPPort port = Connect(out Socket peer);
            peer.Send(new byte[] { 7, 8, 9 });

            // A new port starts with ServerEnvironment on, and turning it off leaves the byte
            // order unchanged.
            Assert.True(port.ServerEnvironment);
            Assert.Equal(7, port.ReadByte());
            port.ServerEnvironment = false;
            Assert.Equal(8, port.ReadByte());
            Assert.Equal(9, port.ReadByte());

            port.ReadTimeout = 100;
            // Setting 100 or -1 leaves the getter at 1511, which the 1500 ms lower bound below
            // relies on.
            Assert.Equal(1511, port.ReadTimeout);
            port.ReadTimeout = -1;
            Assert.Equal(1511, port.ReadTimeout);

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Throws<TimeoutException>(() => port.ReadByte());
            Assert.True(watch.ElapsedMilliseconds >= 1500, "timed out after " + watch.ElapsedMilliseconds + " ms");
            port.Close();
            peer.Close();
        }

        [Fact]
        public void DiscardInBufferDropsPendingInput()
        {
            TCPPort port = Connect(out Socket peer);
            peer.Send(new byte[300]);
            WaitFor(() => port.BytesToRead == 300);

            port.DiscardInBuffer();
            Assert.Equal(0, port.BytesToRead);
            peer.Send(new byte[] { 0x7F });
            // A byte sent after the discard still arrives, so only input already pending is
            // dropped.
            Assert.Equal(0x7F, port.ReadByte());
            port.Close();
            peer.Close();
        }

        [Fact]
        public void IsOpenFollowsTheConnection()
        {
            TCPPort port = Connect(out Socket peer);
            Assert.True(port.IsOpen);
            peer.Close();
            // IsOpen turns false only once the peer's close has reached the port, so it is polled.
            WaitFor(() => !port.IsOpen);
            port.Close();

            port = Connect(out peer);
            port.Close();
            Assert.False(port.IsOpen);
            // BytesToRead reads straight from the socket, which Close has cleared.
            Assert.ThrowsAny<Exception>(() => port.BytesToRead);
            peer.Close();
        }

        [Fact]
        public void ConstructorRefusesAnUnconnectedSocket()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Assert.Throws requires exactly the base Exception type here, not a subclass.
                Exception ex = Assert.Throws<Exception>(() => new TCPPort(socket));
                Assert.Equal("Socket is not connected", ex.Message);
            }
        }
    }

    [Collection("Console")]
    public class TCPPortLogTests
    {
        [Fact]
        public void WriteIsTracedWhenLogIsOn()
        {
            TCPPort port = TCPPortTests.Connect(out Socket peer);
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                port.Write(new byte[] { 1 }, 0, 1);
                // With Log off, nothing is written; the finally restores Console.Out even if a
                // Write throws.
                Assert.Equal("", captured.ToString());
                port.Log = true;
                port.Write(new byte[] { 1 }, 0, 1);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.StartsWith("TCPPort.Write() @ ", captured.ToString());
            port.Close();
            peer.Close();
        }
    }
}
