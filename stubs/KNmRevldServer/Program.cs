// Stand-in for the application server, which can't be had here. It serves IKNmRevldWCF on net.tcp
// at 127.0.0.1, in the form ServiceWrapper's channel speaks (NetTcpBinding, SecurityMode.None): it
// speaks the framing records itself and reads and writes the messages with the served client
// packages' binary message encoder. Service.cs holds its answers.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRevldBD.ServiceReference;

namespace KNmRevldServer
{
    public static class Program
    {
        const string Ns = "http://kactus";

        // dotnet run -- <port> [idle seconds]
        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine($"KNmRevldServer escuchando en net.tcp://127.0.0.1:{port}/IKNmRevldWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port) in the background and returns the port.
        /// A session idle for idleSeconds is dropped; 0 keeps it open.
        /// </summary>
        public static int Start(int port, int idleSeconds)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.ReceiveTimeout = idleSeconds * 1000;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        // One connection is one session.
        static void Serve(TcpClient client)
        {
            var service = new Service();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    // Preamble: version (2 bytes), mode (1), via (sized), known encoding (1), end.
                    for (int record = stream.ReadByte(); record != 0x0C; record = stream.ReadByte())
                    {
                        if (record < 0)
                        {
                            return;
                        }
                        // The version, mode and encoding records are read and thrown away
                        // unchecked, and the via is only skipped by its size, so any preamble is
                        // accepted. A WCF net.tcp service checks these records and can refuse the
                        // session.
                        if (record == 0x02)
                        {
                            stream.ReadExactly(new byte[ReadSize(stream)]);
                        }
                        else
                        {
                            stream.ReadExactly(new byte[record == 0x00 ? 2 : 1]);
                        }
                    }
                    stream.WriteByte(0x0B);
                    // Sized envelopes (0x06) until the end record (0x07), which is answered.
                    for (int record = stream.ReadByte(); record == 0x06; record = stream.ReadByte())
                    {
                        int size = ReadSize(stream);
                        byte[] data = buffers.TakeBuffer(size);
                        stream.ReadExactly(data, 0, size);
                        Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(data, 0, size), buffers));
                        ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, bytes.Count);
                        stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                        buffers.ReturnBuffer(bytes.Array);
                    }
                    stream.WriteByte(0x07);
                }
                catch (IOException)
                {
                    // Idle past the timeout, or the client went away: the session is dropped.
                }
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return size;
                }
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        // Calls the operation named by the request's action, with the parameters read by name from its body.
        static Message Dispatch(Service service, Message request)
        {
            string action = request.Headers.Action;
            string name = action.Substring(action.LastIndexOf('/') + 1);
            // The operation is picked by the last segment of the action alone, whatever namespace
            // comes before it. WCF dispatches on the whole action string.
            MethodInfo method = typeof(IKNmRevldWCF).GetMethod(name);
            ParameterInfo[] parameters = method.GetParameters();
            var args = new object[parameters.Length];
            using (XmlDictionaryReader body = request.GetReaderAtBodyContents())
            {
                body.ReadStartElement(name, Ns);
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (!parameters[i].IsOut)
                    {
                        args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(body);
                    }
                }
            }
            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                Console.WriteLine($"{name}({string.Join(", ", args.Select(Format))}) -> {Format(result)}");
                reply = Message.CreateMessage(request.Version, action + "Response", new ReplyWriter(method, result, args));
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine($"{name}: falla: {ex.InnerException.Message}");
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), ex.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static string Format(object value)
        {
            return value is object[] items ? "{" + string.Join(", ", items.Select(Format)) + "}" : value?.ToString();
        }

        // {Operation}Response: {Operation}Result when not void, then each out and ref parameter in order.
        class ReplyWriter : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyWriter(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                    {
                        Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
                    }
                }
                writer.WriteEndElement();
            }
        }
    }
}
