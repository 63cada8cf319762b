using System;
using System.Text;
using Eto.Forms;
using FTPRushCore;
using System.IO.Pipes;
using System.Security.Principal;
using System.IO;
using System.Threading;
namespace FTPRushDesktop
{
    // Defines the data protocol for reading and writing strings on our stream
    public class StreamString
    {
        /// <summary>
        /// Each message is a two-byte big-endian length followed by that many bytes of UTF-16 text.
        /// </summary>
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            int len = 0;

            // Example: bytes 0x01, 0x04 give 256 + 4 = 260 bytes, which is 130 UTF-16 characters.
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            var inBuffer = new byte[len];
            // A single Read may return fewer bytes than requested, so reading goes on until the
            // whole message is in or the stream ends.
            int read = 0, n;
            while (read < len && (n = ioStream.Read(inBuffer, read, len - read)) > 0)
                read += n;

            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // Length fits in two bytes, so anything past 65535 bytes is cut off and only the first
            // 65535 are sent.
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            // Returns the encoded size plus the two header bytes, even when the payload was
            // truncated.
            return outBuffer.Length + 2;
        }
    }

    public static class Pipe
    {
        private static void ServerThread(object data)
        {
            // Only one pipe instance is allowed, so a single client is served at a time and the
            // same server stream is reused after each disconnect, and closed once the loop ends.
            using NamedPipeServerStream pipeServer =
                new NamedPipeServerStream("FTPRushPipe", PipeDirection.InOut, 1);
            while (true)
            {
                try
                {
                    // Wait for a client to connect
                    pipeServer.WaitForConnection();

                    StreamString ss = new StreamString(pipeServer);
                    var message = ss.ReadString();
                    // The literal "Exit" sent by StopServer ends the loop; any other message is
                    // treated as launch arguments.
                    if (message == "Exit")
                        break;
                    MainForm.ProcessArgs(message);
                }
                // Catch the IOException that is raised if the pipe is broken
                // or disconnected.
                catch (Exception e)
                {
                    Rush.Log(LogFrom.Desktop, LogLevel.Err, e.Message);
                }
                finally
                {
                    // Disconnecting after each message, including on error, lets the next
                    // WaitForConnection accept a new client.
                    if (pipeServer.IsConnected)
                        pipeServer.Disconnect();
                }
            }
        }

        /// <summary>
        /// Thread is created once per process, so StartServer can only be called once.
        /// </summary>
        static Thread server = new Thread(ServerThread);

        public static void StartServer()
        {
            server.Start();
        }

        public static void StopServer()
        {
            SendMessage("Exit");
        }

        public static bool SendMessage(string str)
        {
            try
            {
                using NamedPipeClientStream pipeClient =
                    new NamedPipeClientStream(".", "FTPRushPipe",
                        PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);

                // Timeout of zero gives up at once if no running instance is listening; failure is
                // reported as false, not as an exception.
                pipeClient.Connect(0);
                StreamString ss = new StreamString(pipeClient);
                ss.WriteString(str);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool PipeExist()
        {
            try
            {
                using NamedPipeClientStream pipeClient =
                    new NamedPipeClientStream(".", "FTPRushPipe",
                        PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);

                // Waits up to 10 ms for a listening instance; success means another copy is
                // already running. The probe is closed on return, so the single server instance
                // is free for the message that follows.
                pipeClient.Connect(10);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
