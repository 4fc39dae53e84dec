/*
 * Sends the six arguments to a listener on localhost port 31415 as one string dictionary written
 * with BinaryFormatter, with line and offset as decimal strings. Nothing is read back, and the
 * using blocks close the stream and connection; with no listener, the TcpClient constructor
 * throws.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;

namespace PridaDex.Ipc
{
    public static class TcpSender
    {
        public static void SendMessage(string compileFile, string unitName, string className, string procName, int line, int offset)
        {
            using (TcpClient client = new TcpClient("localhost", 31415))
            {
                using (NetworkStream stream = client.GetStream())
                {
                    var data = new Dictionary<string, string>();
                    data.Add("compileFile", compileFile);
                    data.Add("unitName", unitName);
                    data.Add("className", className);
                    data.Add("procName", procName);
                    data.Add("line", line.ToString());
                    data.Add("offset", offset.ToString());

                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, data);
                }
            }
        }
    }
}
