// Stand-in for the engine's old transport (UnityEngine.Networking: NetworkTransport and its configuration) and for WWW: there is no network here, so hosts and connections are only numbered and nothing ever arrives.
using System;
using System.Collections.Generic;
using System.Net;

namespace UnityEngine.Networking
{
	public enum NetworkError { Ok, WrongHost, WrongConnection, Timeout, MessageToLong, WrongOperation }
	public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }
	public enum QosType { Unreliable, ReliableSequenced, ReliableFragmented }
	public enum ConnectionAcksType { Acks32, Acks64 }

	public class ConnectionConfig
	{
		private readonly List<QosType> channels = new List<QosType>();
		public ushort PacketSize;
		public uint ResendTimeout;
		public uint DisconnectTimeout;
		public uint ConnectTimeout;
		public uint MinUpdateTimeout;
		public uint PingTimeout;
		public uint ReducedPingTimeout;
		public byte NetworkDropThreshold;
		public byte OverflowDropThreshold;
		public byte MaxConnectionAttempt;
		public uint AckDelay;
		public uint SendDelay;
		public ushort MaxCombinedReliableMessageSize;
		public ushort MaxCombinedReliableMessageCount;
		public ushort MaxSentMessageQueueSize;
		public ConnectionAcksType AcksType;
		public bool UsePlatformSpecificProtocols;

		public byte AddChannel(QosType value)
		{
			channels.Add(value);
			return (byte)(channels.Count - 1);
		}
	}

	public class HostTopology
	{
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections) { }
	}

	/// <summary>Hosts and connections get numbers; sends go nowhere and no event ever arrives.</summary>
	public static class NetworkTransport
	{
		private static readonly Dictionary<int, HashSet<int>> hosts = new Dictionary<int, HashSet<int>>();
		private static int nextHost;
		private static int nextConnection = 1;

		public static void Init() { }
		public static void Shutdown() { hosts.Clear(); }

		public static int AddHost(HostTopology topology, int port)
		{
			int id = nextHost++;
			hosts[id] = new HashSet<int>();
			return id;
		}
		public static bool RemoveHost(int hostId) { return hosts.Remove(hostId); }

		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			HashSet<int> conns;
			if (!hosts.TryGetValue(hostId, out conns)) {
				error = (byte)NetworkError.WrongHost;
				return 0;
			}
			int id = nextConnection++;
			conns.Add(id);
			error = (byte)NetworkError.Ok;
			return id;
		}
		public static int ConnectEndPoint(int hostId, EndPoint endPoint, int exceptionConnectionId, out byte error)
		{
			return Connect(hostId, endPoint != null ? endPoint.ToString() : null, 0, exceptionConnectionId, out error);
		}

		private static NetworkError Check(int hostId, int connectionId)
		{
			HashSet<int> conns;
			if (!hosts.TryGetValue(hostId, out conns)) return NetworkError.WrongHost;
			return conns.Contains(connectionId) ? NetworkError.Ok : NetworkError.WrongConnection;
		}

		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			NetworkError e = Check(hostId, connectionId);
			if (e == NetworkError.Ok) hosts[hostId].Remove(connectionId);
			error = (byte)e;
			return e == NetworkError.Ok;
		}

		/// <summary>
		/// Only the ids are checked and the buffer is never sent, unlike Unity, which queues it on
		/// the channel.
		/// </summary>
		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			NetworkError e = Check(hostId, connectionId);
			error = (byte)e;
			return e == NetworkError.Ok;
		}

		/// <summary>
		/// Always gives Nothing in this stub, unlike Unity's transport, which reports connect, data
		/// and disconnect events here.
		/// </summary>
		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			hostId = -1;
			connectionId = 0;
			channelId = 0;
			receivedSize = 0;
			error = (byte)NetworkError.Ok;
			return NetworkEventType.Nothing;
		}

		/// <summary>
		/// The round trip is always 0 in this stub.
		/// </summary>
		public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
		{
			error = (byte)Check(hostId, connectionId);
			return 0;
		}
	}
}

namespace UnityEngine
{
	/// <summary>A web request that fails at once: no machine here reaches the internet.</summary>
	public class WWW : IDisposable
	{
		public WWW(string url) { }
		public bool isDone { get { return true; } }
		public string text { get { return string.Empty; } }
		public void Dispose() { }
	}
}
