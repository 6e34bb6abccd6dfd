// Example: sends TEXT and a newline to the device at HOST:PORT through a TCPPort, prints the
// reply up to the newline, then prints TEXT's words with the last word moved to the front.
// Usage: dotnet run --project example -- HOST PORT TEXT
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Normevio;
using Port;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: dotnet run --project example -- HOST PORT TEXT");
                return 1;
            }
            string text = string.Join(" ", args, 2, args.Length - 2);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(args[0], int.Parse(args[1]));
            TCPPort port = new TCPPort(socket);

            byte[] data = Encoding.UTF8.GetBytes(text + "\n");
            port.Write(data, 0, data.Length);
            List<byte> reply = new List<byte>();
            try
            {
                int b;
                while ((b = port.ReadByte()) != '\n')
                    reply.Add((byte)b);
            }
            catch (TimeoutException)
            {
                Console.WriteLine("The peer went silent for " + port.ReadTimeout + " ms.");
            }
            Console.WriteLine(Encoding.UTF8.GetString(reply.ToArray()));
            port.Close();

            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            words.ShiftElement(words.Length - 1, 0);
            Console.WriteLine(string.Join(" ", words));
            return 0;
        }
    }
}
