/*
 * Replacement for the Riptide networking library, which no registry serves: only the members that
 * src/ and its NetworkManager call. Messages go as length-prefixed frames over TCP on the loopback
 * address, every send mode reliably. The server gives each client an id when it connects and
 * tells the others when one leaves. There are no threads: Update on each side reads what has
 * arrived, raises the events and calls the static [MessageHandler] methods of the loaded
 * assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

namespace Riptide
{
    public enum MessageSendMode { Unreliable, Reliable }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MessageHandlerAttribute : Attribute
    {
        public ushort MessageId { get; }

        public MessageHandlerAttribute(ushort messageId) => MessageId = messageId;
    }

    public class Message
    {
        internal ushort Id { get; }
        private readonly MemoryStream _stream = new();
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        internal Message(ushort id, byte[] payload)
        {
            Id = id;
            _stream.Write(payload);
            _stream.Position = 0;
            _writer = new BinaryWriter(_stream);
            _reader = new BinaryReader(_stream);
        }

        internal byte[] Payload => _stream.ToArray();

        /// <summary>
        /// The send mode is ignored and each call makes a new message, while Riptide takes messages
        /// from a pool and keeps the send mode with each one.
        /// </summary>
        public static Message Create(MessageSendMode sendMode, ushort id) => new Message(id, Array.Empty<byte>());
        public static Message Create(MessageSendMode sendMode, Enum id) => Create(sendMode, Convert.ToUInt16(id));

        public void AddUInt(uint value) => _writer.Write(value);
        public void AddUShort(ushort value) => _writer.Write(value);
        public void AddInt(int value) => _writer.Write(value);
        public void AddFloat(float value) => _writer.Write(value);
        public void AddBool(bool value) => _writer.Write(value);
        public void AddString(string value) => _writer.Write(value ?? "");

        public uint GetUInt() => _reader.ReadUInt32();
        public ushort GetUShort() => _reader.ReadUInt16();
        public int GetInt() => _reader.ReadInt32();
        public float GetFloat() => _reader.ReadSingle();
        public bool GetBool() => _reader.ReadBoolean();
        public string GetString() => _reader.ReadString();
    }

    public static class MessageExtensions
    {
        public static void AddVector3(this Message message, Vector3 value)
        {
            message.AddFloat(value.x);
            message.AddFloat(value.y);
            message.AddFloat(value.z);
        }

        public static Vector3 GetVector3(this Message message) => new Vector3(message.GetFloat(), message.GetFloat(), message.GetFloat());

        public static void AddQuaternion(this Message message, Quaternion value)
        {
            message.AddVector3(new Vector3(value.x, value.y, value.z));
            message.AddFloat(value.w);
        }

        public static Quaternion GetQuaternion(this Message message) =>
            new Quaternion(message.GetFloat(), message.GetFloat(), message.GetFloat(), message.GetFloat());
    }

    /// <summary>
    /// One end of a TCP connection. A frame is its length, a kind, an id and the payload.
    /// </summary>
    public class Connection
    {
        internal const byte UserMessage = 0, Welcome = 1, ClientLeft = 2;

        public ushort Id { get; }
        private readonly Socket _socket;
        private readonly List<byte> _received = new();

        internal Connection(ushort id, Socket socket)
        {
            Id = id;
            _socket = socket;
            _socket.NoDelay = true;
        }

        internal void Send(byte kind, ushort id, byte[] payload)
        {
            var frame = new byte[7 + payload.Length];
            BitConverter.TryWriteBytes(frame.AsSpan(0), 3 + payload.Length);
            frame[4] = kind;
            BitConverter.TryWriteBytes(frame.AsSpan(5), id);
            payload.CopyTo(frame, 7);
            try { _socket.Send(frame); }
            catch (SocketException) { } // the next Receive finds the connection closed
        }

        internal void Send(Message message) => Send(UserMessage, message.Id, message.Payload);

        /// <summary>
        /// Hands on each whole frame that has arrived; false once the other end has closed.
        /// </summary>
        internal bool Receive(Action<byte, ushort, Message> handle)
        {
            bool closed;
            try
            {
                closed = _socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0;
                var chunk = new byte[_socket.Available];
                if (chunk.Length > 0) _socket.Receive(chunk);
                _received.AddRange(chunk);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return false;
            }
            while (_received.Count >= 7)
            {
                int length = BitConverter.ToInt32(_received.GetRange(0, 4).ToArray());
                if (_received.Count < 4 + length) break;
                var frame = _received.GetRange(4, length).ToArray();
                _received.RemoveRange(0, 4 + length);
                ushort id = BitConverter.ToUInt16(frame, 1);
                handle(frame[0], id, new Message(id, frame[3..]));
            }
            return !closed;
        }

        internal void Close() => _socket.Close();
    }

    public class ServerConnectedEventArgs : EventArgs
    {
        public Connection Client { get; }

        public ServerConnectedEventArgs(Connection client) => Client = client;
    }

    public class ServerDisconnectedEventArgs : EventArgs
    {
        public Connection Client { get; }

        public ServerDisconnectedEventArgs(Connection client) => Client = client;
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public ushort Id { get; }

        public ClientDisconnectedEventArgs(ushort id) => Id = id;
    }

    public class Server
    {
        public event EventHandler<ServerConnectedEventArgs> ClientConnected;
        public event EventHandler<ServerDisconnectedEventArgs> ClientDisconnected;

        private TcpListener _listener;
        private ushort _maxClientCount;
        private readonly Dictionary<ushort, Connection> _clients = new();

        public bool IsRunning => _listener != null;

        public void Start(ushort port, ushort maxClientCount)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _maxClientCount = maxClientCount;
        }

        public void Stop()
        {
            foreach (var client in _clients.Values)
                client.Close();
            _clients.Clear();
            _listener?.Stop();
            _listener = null;
        }

        public void Update()
        {
            while (IsRunning && _listener.Pending())
            {
                var socket = _listener.AcceptSocket();
                if (_clients.Count >= _maxClientCount)
                {
                    socket.Close();
                    continue;
                }
                ushort id = 1;
                while (_clients.ContainsKey(id)) id++;
                var client = _clients[id] = new Connection(id, socket);
                client.Send(Connection.Welcome, id, Array.Empty<byte>());
                ClientConnected?.Invoke(this, new ServerConnectedEventArgs(client));
            }
            foreach (var client in _clients.Values.ToList())
            {
                if (client.Receive((kind, id, message) => Handlers.Invoke(Handlers.OnServer, id, client.Id, message)))
                    continue;
                _clients.Remove(client.Id);
                client.Close();
                foreach (var other in _clients.Values)
                    other.Send(Connection.ClientLeft, client.Id, Array.Empty<byte>());
                ClientDisconnected?.Invoke(this, new ServerDisconnectedEventArgs(client));
            }
        }

        /// <summary>
        /// shouldRelease is ignored here, as it is on SendToAll and on the client's Send; in
        /// Riptide a true value returns the message to its pool after sending.
        /// </summary>
        public void Send(Message message, ushort toClientId, bool shouldRelease = true)
        {
            if (_clients.TryGetValue(toClientId, out var client))
                client.Send(message);
        }

        public void SendToAll(Message message, bool shouldRelease = true)
        {
            foreach (var client in _clients.Values)
                client.Send(message);
        }
    }

    public class Client
    {
        public event EventHandler Connected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        private Connection _connection;

        public ushort Id { get; private set; }
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Connects synchronously, blocking until the TCP connect succeeds or fails, and reports
        /// failure only by the log and the false return; Riptide's Connect returns once an attempt
        /// has started and reports a failure later through its ConnectionFailed event.
        /// </summary>
        public bool Connect(string address, ushort port)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(address, port);
            }
            catch (SocketException e)
            {
                Debug.LogError($"[Client] Could not connect to {address}:{port}: {e.Message}");
                return false;
            }
            _connection = new Connection(0, socket);
            return true;
        }

        public void Disconnect()
        {
            _connection?.Close();
            _connection = null;
            IsConnected = false;
        }

        public void Update()
        {
            if (_connection != null && !_connection.Receive(Handle))
                Disconnect();
        }

        public void Send(Message message, bool shouldRelease = true) => _connection?.Send(message);

        private void Handle(byte kind, ushort id, Message message)
        {
            if (kind == Connection.Welcome)
            {
                Id = id;
                IsConnected = true;
                Connected?.Invoke(this, EventArgs.Empty);
            }
            else if (kind == Connection.ClientLeft)
                ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs(id));
            else
                Handlers.Invoke(Handlers.OnClient, id, message);
        }
    }

    /// <summary>
    /// The [MessageHandler] methods of the assemblies that use this one: a server's take the
    /// sender's id and the message, a client's the message alone.
    /// </summary>
    internal static class Handlers
    {
        internal static readonly Dictionary<ushort, MethodInfo> OnServer = new(), OnClient = new();

        static Handlers()
        {
            string self = typeof(Message).Assembly.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == self));
            foreach (var method in assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                if (attribute != null)
                    (method.GetParameters().Length == 2 ? OnServer : OnClient)[attribute.MessageId] = method;
            }
        }

        internal static void Invoke(Dictionary<ushort, MethodInfo> handlers, ushort id, params object[] args)
        {
            if (!handlers.TryGetValue(id, out var method))
            {
                Debug.LogWarning($"[Handlers] No handler for message {id}");
                return;
            }
            try { method.Invoke(null, args); }
            catch (TargetInvocationException e) { Debug.LogError($"[Handlers] {e.InnerException}"); }
        }
    }
}
