// Stand-in for Steamworks' P2P networking: packets go over UDP on 127.0.0.1 to the port the other
// user published in the network folder; what arrives is read in order, by channel.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
	public static class SteamNetworking
	{
		/// <summary>A packet: magic, sender id, receiver id, channel, then the data.</summary>
		private const int Header = 22, MaxPacket = 60000;
		private const ushort Magic = 0x5350;

		private sealed class Packet
		{
			public ulong from;
			public int channel;
			public byte[] data;
		}

		private static Socket socket;
		private static Timer heartbeat;
		/// <summary>Held while the port file is refreshed or removed, so a late refresh cannot bring it back.</summary>
		private static readonly object beat = new object();
		private static readonly ConcurrentQueue<Packet> arrived = new ConcurrentQueue<Packet>();
		private static readonly List<Packet> inbox = new List<Packet>();
		private static readonly Dictionary<ulong, (int port, long until)> ports = new Dictionary<ulong, (int port, long until)>();
		/// <summary>Users with an open session (sent to or accepted), users asked about, users already reported unreachable.</summary>
		private static readonly HashSet<ulong> sessions = new HashSet<ulong>(), requested = new HashSet<ulong>(), failed = new HashSet<ulong>();

		internal static bool Start()
		{
			try {
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				socket.ReceiveBufferSize = 4 << 20;
				socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			} catch (SocketException) {
				socket?.Dispose();
				socket = null;
				return false;
			}
			Socket s = socket;
			int port = ((IPEndPoint)s.LocalEndPoint).Port;
			new Thread(() => Receive(s)) { IsBackground = true, Name = "P2P receive" }.Start();
			Store.WritePort(port);
			heartbeat = new Timer(_ => {
				lock (beat) {
					try { if (socket == s) Store.WritePort(port); } catch (Exception) { }
				}
			}, null, 1000, 1000);
			return true;
		}

		internal static void Stop()
		{
			lock (beat) {
				heartbeat?.Dispose();
				heartbeat = null;
				Store.DeletePort();
				socket?.Dispose();
				socket = null;
			}
			arrived.Clear();
			inbox.Clear();
			ports.Clear();
			sessions.Clear();
			requested.Clear();
			failed.Clear();
		}

		/// <summary>The receiving thread: queues each packet addressed to this user until the socket closes.</summary>
		private static void Receive(Socket s)
		{
			byte[] buffer = new byte[65536];
			while (true) {
				int n;
				try { n = s.Receive(buffer); }
				catch (ObjectDisposedException) { return; }
				catch (SocketException) {
					if (socket != s) return;
					continue;
				}
				if (n < Header || BitConverter.ToUInt16(buffer, 0) != Magic || BitConverter.ToUInt64(buffer, 10) != Store.UserId.m_SteamID) continue;
				byte[] data = new byte[n - Header];
				Buffer.BlockCopy(buffer, Header, data, 0, data.Length);
				arrived.Enqueue(new Packet { from = BitConverter.ToUInt64(buffer, 2), channel = BitConverter.ToInt32(buffer, 18), data = data });
			}
		}

		/// <summary>Moves arrived packets to the inbox; the first one from a user without a session asks for one (P2PSessionRequest_t).</summary>
		internal static void Poll()
		{
			Packet p;
			while (arrived.TryDequeue(out p)) {
				inbox.Add(p);
				failed.Remove(p.from);
				if (!sessions.Contains(p.from) && requested.Add(p.from)) {
					Dispatcher.Post(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(p.from) });
				}
			}
		}

		/// <summary>
		/// Sends to the user's published port. False only for a bad call; a user who is not signed in
		/// (no fresh port) gets the packet dropped and P2PSessionConnectFail_t, once until they are heard from again.
		/// </summary>
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
		{
			if (socket == null || !steamIDRemote.IsValid() || !steamIDRemote.BIndividualAccount() || pubData == null || cubData > pubData.Length || cubData > MaxPacket) return false;
			ulong to = steamIDRemote.m_SteamID;
			sessions.Add(to);
			int port;
			if (!Endpoint(to, out port)) {
				if (failed.Add(to)) {
					EP2PSessionError error = port == 0 ? EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn : EP2PSessionError.k_EP2PSessionErrorTimeout;
					Dispatcher.Post(new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = (byte)error });
				}
				return true;
			}
			failed.Remove(to);
			byte[] packet = new byte[Header + cubData];
			BitConverter.TryWriteBytes(new Span<byte>(packet, 0, 2), Magic);
			BitConverter.TryWriteBytes(new Span<byte>(packet, 2, 8), Store.UserId.m_SteamID);
			BitConverter.TryWriteBytes(new Span<byte>(packet, 10, 8), to);
			BitConverter.TryWriteBytes(new Span<byte>(packet, 18, 4), nChannel);
			Buffer.BlockCopy(pubData, 0, packet, Header, (int)cubData);
			try { socket.SendTo(packet, new IPEndPoint(IPAddress.Loopback, port)); }
			catch (SocketException) { return false; }
			return true;
		}

		/// <summary>The user's port, read from the network folder at most once a second while it is fresh.</summary>
		private static bool Endpoint(ulong user, out int port)
		{
			long now = Environment.TickCount64;
			if (ports.TryGetValue(user, out (int port, long until) known) && known.until > now) {
				port = known.port;
				return true;
			}
			if (!Store.Alive(user, out port)) return false;
			ports[user] = (port, now + 1000);
			return true;
		}

		/// <summary>The oldest packet on the channel; a longer packet than the buffer is cut to fit.</summary>
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
		{
			Poll();
			int i = inbox.FindIndex(p => p.channel == nChannel);
			if (i < 0) {
				pcubMsgSize = 0;
				psteamIDRemote = CSteamID.Nil;
				return false;
			}
			Packet packet = inbox[i];
			inbox.RemoveAt(i);
			pcubMsgSize = (uint)Math.Min(packet.data.Length, Math.Min(cubDest, pubDest.Length));
			Buffer.BlockCopy(packet.data, 0, pubDest, 0, (int)pcubMsgSize);
			psteamIDRemote = new CSteamID(packet.from);
			return true;
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
		{
			if (!steamIDRemote.IsValid()) return false;
			requested.Remove(steamIDRemote.m_SteamID);
			sessions.Add(steamIDRemote.m_SteamID);
			return true;
		}

		/// <summary>Ends the session and drops what that user sent and was not read yet.</summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			ulong user = steamIDRemote.m_SteamID;
			requested.Remove(user);
			failed.Remove(user);
			inbox.RemoveAll(p => p.from == user);
			return sessions.Remove(user);
		}
	}
}
