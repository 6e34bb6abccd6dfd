using System;

namespace Normevio
{
    /// <summary>
    /// A byte port over some transport, implemented by TCPPort. It is disposable, and Close on
    /// TCPPort is the same as Dispose.
    /// </summary>
    public interface IPort : IDisposable
    {
        /// <summary>
        /// The timeout in milliseconds to wait for read operations to finish. Pass -1 to block indefinitely. 
        /// </summary>
        int ReadTimeout { get; set; }

        /// <summary>
        /// The timeout in milliseconds to wait for write operations to finish. Pass -1 to block indefinitely. 
        /// </summary>
        int WriteTimeout { get; set; }

        /// <summary>
        /// Gets a value indicating whether the port is open or not.
        /// </summary>
        /// <value></value>    
        bool IsOpen { get; }

        /// <summary>
        /// Implementations whose transport is already connected may make this a no-op.
        /// </summary>
        void Open();

        void Close();

        /// <summary>
        /// Perform discard input buffer
        /// </summary>
        void DiscardInBuffer();

        /// <summary>
        /// Writes the specified data to the serial port.
        /// </summary>
        /// <param name="data">Byte array that contains the data to write to the port</param>
        /// <param name="offset">Offset in the data array</param>
        /// <param name="len">Number of bytes to be written to the port</param>
        void Write(byte[] data, int offset, int len);

        /// <summary>
        /// Reads a number of bytes from external device
        /// </summary>
        /// <param name="data">Byte array where received data will be placed.</param>
        /// <param name="offset">Offset in the array.</param>
        /// <param name="len">Number of bytes to be read from serial port.</param>
        /// <returns>The number of bytes read from the serial port.</returns>
        int Read(byte[] data, int offset, int len);

        /// <summary>
        /// Synchronously reads one byte from the serial port.
        /// </summary>
        /// <returns>-1 on EOF</returns>
        int ReadByte();

        /// <summary>
        /// The count of bytes that can be read right now without waiting.
        /// </summary>
        int BytesToRead { get;}
    }
}
