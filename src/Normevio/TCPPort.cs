using System;

using System.Net.Sockets;
using System.Threading;

namespace Normevio
{
    /// <summary>
    /// TCPPort class
    /// </summary>
	public class TCPPort : IPort
    {
        #region Data Members

        Socket clientSocket;
        NetworkStream networkStream;

        private int readTimeout = 1511;
        private int _writeTimeout;

        object locker = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TCPPort"/> class.
        /// </summary>
        public TCPPort(Socket clientSocket)
        {
            // Only an already connected socket is accepted. Open therefore has nothing to do.
            if (!clientSocket.Connected)
            {
                throw new Exception("Socket is not connected");
            }
            this.clientSocket = clientSocket;
            networkStream = new NetworkStream(this.clientSocket);
            // NetworkStream reads need a blocking socket.
            this.clientSocket.Blocking = true;
            // The default is Thread.Sleep polling in ReadByte, with logging off.
            ServerEnvironment = true;
            Log = false;
        }
        #endregion

        #region IStream member implementation
        /// <summary>
        /// The timeout in milliseconds to wait for read operations to finish. Values below 1511 are raised to 1511. 
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return this.readTimeout;
            }
            set
            {
                // Any value below 1511 is stored as 1511. That includes -1, so ReadByte and Read can
                // never block indefinitely even though IPort documents -1 that way.
                this.readTimeout = value;
                if (value < 1511)
                    this.readTimeout = 1511;
            }
        }
        /// <summary>
        /// The timeout in milliseconds to wait for write operations to finish. Pass -1 to block indefinitely. 
        /// </summary>
        public int WriteTimeout
        {
            get
            {
                return this._writeTimeout;
            }
            set
            {
                // Write applies the stored value to the socket, where 0 and -1 mean no limit.
                this._writeTimeout = value;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the port is open or not.
        /// </summary>
        /// <value></value>    
        public bool IsOpen
        {
            get { return IsConnected(); }
        }
        #endregion

        #region Open Port
        /// <summary>
        /// The socket is already connected, so there is nothing to open.
        /// </summary>
        public void Open()
        {
            return;

        }
        #endregion

        #region IPort Implementation

        public bool ServerEnvironment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Log enable
        /// </summary>
        public bool Log
        {
            get;
            set;
        }
        #endregion
        public void Close()
        {
            Dispose();
        }
        /// <summary>
        /// Perform discard input buffer
        /// </summary>
        public void DiscardInBuffer()
        {
            if (this.clientSocket.Available > 0)
            {
                if (Log) Console.WriteLine("DiscardInBuffer - " + this.clientSocket.Available + " bytes");
                byte[] buffer = new byte[1024 * 128];
                // Only one Receive is made, so at most 128 KiB is discarded per call. More pending
                // input stays in the socket, which the second log line shows.
                this.clientSocket.Receive(buffer);
                if (Log) Console.WriteLine("DiscardInBuffer - " + this.clientSocket.Available + " bytes");
            }
        }
		/// <summary>
		/// Writes the specified data to the port.
		/// </summary>
		/// <param name="data">Byte array that contains the data to write to the port</param>
		/// <param name="offset">Offset in the data array</param>
		/// <param name="len">Number of bytes to be written to the port</param>
		public void Write(byte[] data, int offset, int len)
		{
			#region Source DEBUG
			if (this.Log) {
				Console.WriteLine("TCPPort.Write() @ " + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
			}
            #endregion
	            
			this.clientSocket.SendTimeout = this._writeTimeout;
			networkStream.Write(data, offset, len);
		}

		/// <summary>
		/// Reads a number of bytes from external device
		/// </summary>
		/// <param name="data">Byte array where received data will be placed.</param>
		/// <param name="offset">Offset in the array.</param>
		/// <param name="len">Number of bytes to be read from the port.</param>
		/// <returns>The number of bytes read from the port.</returns>
		public int Read(byte[] data, int offset, int len)
		{
		    this.clientSocket.ReceiveTimeout = ReadTimeout;
		    int totalBytesRead = networkStream.Read(data, offset, len);
		    // An 8-byte read at offset 0 that starts 0x40 0x06 and ends 0x0A has its leading 0x40
		    // dropped. The rest moves down one place and 7 is returned. The byte at index 7 is
		    // left stale.
		    if (totalBytesRead == 8 && offset == 0 &&
		        data[0] == 0x40 && data[1] == 0x06 && data[7] == 0x0a)
		    {
		        // [0x40, 0x06, ..., 0x0A]
		        // the leading 0x40 before ack is causing problems to TCP communications, so we remove it
		        
                for (int i = 0; i < totalBytesRead - 1; i++)
		            data[i] = data[i + 1];
		        return totalBytesRead - 1;
		    }
			return totalBytesRead;
		}

		/// <summary>
		/// Synchronously reads one byte from the port.
		/// </summary>
		/// <returns></returns>
		public int ReadByte()
		{
			if (this.Log) 
				Console.WriteLine("TCPPort.ReadByte() @ " + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
			            
            DateTime startTime = DateTime.Now;
		    // This polls Available every millisecond instead of blocking in the stream. A silent
		    // peer then ends in a TimeoutException after ReadTimeout ms and never hangs. With the
		    // default of 1511 ms that is about 1.5 s.
		    while ((DateTime.Now - startTime).TotalMilliseconds < ReadTimeout)
            {
                if (this.clientSocket.Available > 0)	// there are data available
			        return this.networkStream.ReadByte(); 
                // Outside a server environment the loop parks for 1 ms with Monitor.Wait. Inside
                // one it uses Thread.Sleep. Both give roughly a 1 ms poll interval.
                if (!ServerEnvironment)
                    lock (locker)
                        Monitor.Wait(this.locker, TimeSpan.FromMilliseconds(1));
                else
                    Thread.Sleep(1);
                
                if (Log)
                {
                    int elapsedMilliseconds = (int)(DateTime.Now - startTime).TotalMilliseconds;
                    if (elapsedMilliseconds > 1000)
                    {
                        // print event after more than 1 second
                        Console.WriteLine("Slow reply response time = " + elapsedMilliseconds + " [ms]");
                    }
                }
            }
            throw new TimeoutException("ReadTimeout msec expired");
        }

        bool IsSocketConnected()
	    {
            if (this.clientSocket == null || !this.clientSocket.Connected )
		        return false;
            // If Poll reports readable while Available is 0, the peer has closed the connection,
            // so this counts as disconnected. Poll waits up to 1000 microseconds.
            return !((this.clientSocket.Poll(1000, SelectMode.SelectRead) && (this.clientSocket.Available == 0)) || !this.clientSocket.Connected);
        }
		/// <summary>
		/// Test connection with host device
		/// </summary>
		/// <returns>Result of connecion test</returns>
		public bool IsConnected()
		{
		    if (this.clientSocket == null || !this.clientSocket.Connected)
		        return false;
            
            bool connectionStatus = IsSocketConnected();
			 if (this.Log) Console.WriteLine("IsConnected[" + connectionStatus + "] @" + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
			
			return connectionStatus;
		}

		public void Dispose()
		{
           if (this.Log && this.clientSocket != null) Console.WriteLine("Dispose() @ " + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
            if (this.clientSocket != null)
            {
                // Each teardown step is in its own try, so a failure in Shutdown or Close still
                // lets the later steps run.
                try
                {
                    this.clientSocket.Shutdown(SocketShutdown.Both);
                    if (this.Log) Console.WriteLine("Shutdown() @ " + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    if (this.Log) Console.WriteLine("Shutdown() exception: " + ex.Message);
                }

                try
                {
                    this.clientSocket.Close();
                    if (this.Log) Console.WriteLine("Close() @ " + this.clientSocket.LocalEndPoint + " -> " + this.clientSocket.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    if (this.Log) Console.WriteLine("Close() exception: " + ex.Message);
                }

                try
                {
                    networkStream.Dispose();
                    if (this.Log) Console.WriteLine("NetworkStream Dispose()");
                }
                catch (Exception ex)
                {
                    if (this.Log) Console.WriteLine("NetworkStream Dispose()" + ex.Message);
                }    
            }

            // Once cleared, the IsConnected checks return false. Members that use clientSocket
            // without a null check will throw instead.
            this.clientSocket = null;
	 	}

	    /// <summary>
	    /// This reads straight from the socket and throws after Dispose.
	    /// </summary>
	    public int BytesToRead { get { return this.clientSocket.Available; } }
	}	
}
