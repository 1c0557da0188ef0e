/*
 * Connects to a matchmaking server on the same machine over a UNET socket and exchanges lobby
 * messages with it. StartClient builds this machine's identity and derives a base port from the
 * user name. It then opens the socket and starts a coroutine that connects, registers, and retries
 * on failure. Socket callbacks set the connection state and decode replies by their first byte
 * into static fields such as lobbyIdFound, which callers read. Requests such as FindLobby are
 * one-way sends. Machine holds the port layout derived from one base port, and MsgData builds and
 * reads the byte-prefixed binary messages.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

// Platform-independent functionality for discovering hosts and creating lobbies to play online

public class MatchMakerClient : MonoBehaviour
{
	/// <summary>
	/// Set by StartClient; its peer id, name and base port are sent in the register message.
	/// </summary>
	public static Machine myMachine;

	/// <summary>
	/// Assigned in Awake; the static methods use it to start coroutines, so StartClient needs Awake
	/// to have run.
	/// </summary>
	static MatchMakerClient instance = null;

	const string LOCAL_HOST = "127.0.0.1";
	const int CLIENT_PORT_MIN = 30000;
	const int CLIENT_PORT_MAX = 40000;
	const int SERVER_PORT = 5301;
	const int BUFFER_SIZE = 1000;

	static int clientConnectionId;

	/// <summary>
	/// True only after a ConnectEvent arrived while an attempt was in progress.
	/// </summary>
	public static bool isConnected {
		get {
			return connectingToServer == BusyState.DONE;
		}
	}

	static BusyState connectingToServer;

	/// <summary>
	/// These stay null until the matching server reply arrives, and only ClientHandleMessage sets
	/// them.
	/// </summary>
	public static int? lobbyIdFound = null;
	public static int? lobbyIdCreated = null;
	public static int? lobbyIdInvited = null;
	public static bool? lobbyJoined = null;
	public static string lobbyHostPeerId;

	static UnetSocket unetSocket;

	void Awake() {
		GameStates.CheckSingleton<MatchMakerClient>(this, ref instance);

		unetSocket = new UnetSocket("MatchMakerClient");
	}

	void OnDestroy() {
		unetSocket.Stop();
	}

	public static void StartClient()
	{
		myMachine = new Machine();

		// % and * share precedence and bind left to right, so this is (hash % 1000) * 10; for
		// example, a hash remainder of 123 gives 30000 + 1230 = 31230, and steps of 10 leave room
		// for Machine's offsets +1 to +3.
		int p = MatchMakerClient.CLIENT_PORT_MIN + ((string)Platform.current.GetUserName()).GetHashCode() % MatchMakerClient.BUFFER_SIZE * 10;
		if (p >= 32974 && p <= 32976) {
			// Conflict with MatchMakerLocal ports
			p += 3;
		}
		myMachine.portBase = p;
		myMachine.playerName = Platform.current.GetUserName();
		myMachine.peerId = Platform.current.GetUserId();

		// The socket must be started before the coroutine calls Connect on it.
		instance.CreateClient(myMachine.portBase);
		instance.StartCoroutine(instance.CConnectToServer());
	}

	private void CreateClient(int clientPort)
	{
		// The only connection this socket makes is the one to the server.
		int maxNumberOfPeers = 1;
		ConnectionConfig connConfig = new ConnectionConfig();
		connConfig.AddChannel(QosType.ReliableSequenced);
		Machine.SetConnectionConfig(connConfig);
		HostTopology hostTopology = new HostTopology(connConfig, maxNumberOfPeers);

		unetSocket.Start(hostTopology, clientPort, OnReceive, OnTimeOut);
	}

	IEnumerator CConnectToServer()
	{
		Debug.Log("Trying to connect to MatchMaker (my uid: " + myMachine.portBase + ")");
		// Uses real time, so the 120-second window ignores the time scale.
		float timeout = Time.realtimeSinceStartup + 120f;
		while (connectingToServer != BusyState.DONE && Time.realtimeSinceStartup < timeout)
		{
			// Set before Connect because the callbacks only resolve an attempt that is BUSY:
			// ConnectEvent moves it to DONE and a timeout moves it to FAILED.
			connectingToServer = BusyState.BUSY;
			clientConnectionId = unetSocket.Connect(LOCAL_HOST, SERVER_PORT);

			if (clientConnectionId == 0) {
				// No connection left. Can't connect any further.
				break;
			}

			// Waits one frame at a time until OnReceive or OnTimeOut changes the state.
			while (connectingToServer == BusyState.BUSY)
			{
				yield return null;
			}

			if (connectingToServer == BusyState.DONE)
			{
				// Connected. Register myMachine
				int machineId = 0;
				// Fields are written as type byte, int, peer id, name and base port, and must be
				// read in that order.
				SendServer(MsgData.Write(MsgData.msgDevRegister).AddInt(machineId).AddString(myMachine.peerId).AddString(myMachine.playerName).AddInt(myMachine.portBase));
			}
			else
			{
				// After a failed attempt, waits four seconds before retrying while the window
				// lasts.
				yield return new WaitForSeconds(4);
			}
		}

		Debug.Log("Connection to MatchMaker: " + connectingToServer);
	}

	private bool OnReceive(int connectionId, NetworkEventType networkEvent, byte[] data, int dataSize)
	{
		switch (networkEvent)
		{
			case NetworkEventType.DataEvent:
				MsgData msgData = MsgData.Read(data);
				// The first byte is the type written by MsgData.Write; the handler reads the
				// remaining fields in order.
				return ClientHandleMessage(msgData.GetByte(), msgData);
			case NetworkEventType.ConnectEvent:
				if (connectingToServer == BusyState.BUSY) {
					connectingToServer = BusyState.DONE;
				}
				return true;
		}
		// Event types other than data and connect report as unhandled.
		return false;
	}

	private void OnTimeOut(int connectionId)
	{
		// A timeout during an attempt only marks it failed so the running loop retries; any other
		// timeout means the connection was lost, so the state resets and a new connect loop
		// starts.
		if (connectingToServer == BusyState.BUSY) {
			connectingToServer = BusyState.FAILED;
		} else {
			Debug.Log("Connection to matchmaker lost");
			connectingToServer = BusyState.NONE;
			instance.StartCoroutine(instance.CConnectToServer());
		}
	}
		
	static bool ClientHandleMessage(byte msg, MsgData data)
	{
		switch (msg)
		{
			// Each case reads its fields in the order the server wrote them; reading out of order
			// would misparse the rest.
			case MsgData.msgDevFoundLobby:
				lobbyIdFound = data.GetInt();
				Debug.Log("Found lobby: " + lobbyIdFound);
				return true;

			case MsgData.msgDevCreatedLobby:
				lobbyIdCreated = data.GetInt();
				Debug.Log("Created lobby: " + lobbyIdCreated);
				return true;

			case MsgData.msgDevMachineInfo:
				string peerId = data.GetString();
				string machineName = data.GetString();
				int machinePort = data.GetInt();
				PlatformDev pd = Platform.current as PlatformDev;
				if (pd != null)
				{
					pd.AddMachine(peerId, machineName, machinePort);
				}
				return true;

			case MsgData.msgDevJoinedLobby:
				string lobbyHostPeerId = data.GetString();
				string lobbyHostMachineName = data.GetString();
				int lobbyHostPort = data.GetInt();
				// A negative port means the join was refused, so no host is recorded.
				if (lobbyHostPort < 0)
				{
					lobbyJoined = false;
				}
				else
				{
					lobbyJoined = true;
					// Qualified with the class name because the local variable has the same name
					// as the static field.
					MatchMakerClient.lobbyHostPeerId = lobbyHostPeerId;
					PlatformDev pd1 = Platform.current as PlatformDev;
					if (pd1 == null)
					{
						Debug.LogError("MatchMakerClient: don't know how to set host for this platform");
					}
					else
					{
						pd1.AddMachine(lobbyHostPeerId, lobbyHostMachineName, lobbyHostPort);
					}
				}
				Debug.Log("Lobby joined result: " + lobbyJoined);
				return true;

			case MsgData.msgDevInvited:
				int lobbyId = data.GetInt();
				PlatformDev pd2 = Platform.current as PlatformDev;
				if (pd2 == null) {
					Debug.LogError("MatchMakerClient: don't know how to invite for this platform");
				} else {
					pd2.Invited(lobbyId);
				}
				return true;

			default:
				Debug.LogWarning("MatchMakerClient.ClientHandleMessage: Unknown message " + msg);
				return false;
		}
	}

	private static void SendServer(MsgData data)
	{
		// Channel 0 is the single ReliableSequenced channel added in CreateClient.
		NetworkError networkError = unetSocket.Send(clientConnectionId, 0, data.ToBytes());
		if (networkError != NetworkError.Ok)
		{
			Debug.LogError("MatchMakerClient.SendServer: " + networkError);
		}
	}

	public static void FindLobby(MMOnlineMode mmOnlineMode)
	{
		// The reply arrives later as msgDevFoundLobby and sets lobbyIdFound.
		SendServer(MsgData.Write(MsgData.msgDevFindLobby).AddInt((int)mmOnlineMode));
	}

	public static void CreateLobby(MMOnlineMode mmOnlineMode)
	{
		SendServer(MsgData.Write(MsgData.msgDevCreateLobby).AddInt((int)mmOnlineMode));
	}

	public static void JoinLobby(int lobbyId)
	{
		SendServer(MsgData.Write(MsgData.msgDevJoinLobby).AddInt(lobbyId));
	}

	public static void InviteOthers(int lobbyId)
	{
		SendServer(MsgData.Write(MsgData.msgDevInviteOthers).AddInt(lobbyId));
	}

	public static void SetLobbyOpen(int lobbyId, bool open)
	{
		SendServer(MsgData.Write(MsgData.msgDevSetLobbyOpen).AddInt(lobbyId).AddBool(open));
	}

	public static void LeaveLobby(int lobbyId)
	{
		SendServer(MsgData.Write(MsgData.msgDevLeaveLobby).AddInt(lobbyId));
	}
}

/// <summary>
/// Describes one machine through one base port, from which the other ports are derived by fixed
/// offsets.
/// </summary>
public class Machine
{
	public int portBase;
	public string playerName;
	public string peerId;

	/// <summary>
	/// -1 means no connection has been assigned.
	/// </summary>
	public int connectionId = -1;

	public int portPlatform
	{
		get {
			return portBase;
		}
	}

	/// <summary>
	/// For example, base 31230 gives 31231 here, 31232 for send sockets and 31233 for chat.
	/// </summary>
	public int portListenSockets
	{
		get {
			return portBase + 1;
		}
	}

	public int portSendSockets
	{
		get {
			return portBase + 2;
		}
	}

	public int portChat
	{
		get {
			return portBase + 3;
		}
	}

	public override string ToString()
	{
		return playerName + "(" + peerId + ", port " + portBase + ", C" + connectionId + ")";
	}

	/// <summary>
	/// Shared settings applied to the socket's connection setup before the topology is built.
	/// </summary>
	public static void SetConnectionConfig(ConnectionConfig connConfig)
	{
		connConfig.SendDelay = 0; // How long to wait before sending packets to accumulate into one larger packet
		connConfig.MinUpdateTimeout = 1; // Minimum time in ms that the network will wait between checking for socket events.
		connConfig.MaxCombinedReliableMessageCount = 1;
		connConfig.AcksType = ConnectionAcksType.Acks64;
		connConfig.PacketSize = 1024;
		connConfig.UsePlatformSpecificProtocols = false;
		connConfig.DisconnectTimeout = 20000; // Min 500.
		connConfig.NetworkDropThreshold = 50; // 0-100
		connConfig.OverflowDropThreshold = 50; // 0-100
		// A quarter of the disconnect timeout: 20000 / 4 = 5000.
		connConfig.PingTimeout = connConfig.DisconnectTimeout / 4;
	}
}

/// <summary>
/// Wraps a stream with either a writer or a reader, never both; the first byte of every message is
/// its type code.
/// </summary>
public class MsgData
{
	MemoryStream stream;
	BinaryWriter writer;
	BinaryReader reader;

	// Dev messages
	public const byte msgDevRegister = 50;
	public const byte msgDevFindLobby = 51;
	public const byte msgDevFoundLobby = 52;

	public const byte msgDevCreateLobby = 53;
	public const byte msgDevCreatedLobby = 54;
	public const byte msgDevJoinLobby = 55;
	public const byte msgDevJoinedLobby = 56;
	public const byte msgDevMachineInfo = 57;
	public const byte msgDevInviteOthers = 58;
	public const byte msgDevInvited = 59;
	public const byte msgDevLeaveLobby = 60;
	public const byte msgDevSetLobbyOpen = 61;

	// Normal messages
	public const byte msgRegister = 1;
	public const byte msgInviteOthers = 2;
	public const byte msgInvited = 3;

	public const byte msgWriteSession = 4;
	public const byte msgWriteSessionReply = 5;
	public const byte msgGetSession = 6;
	public const byte msgGetSessionReply = 7;
	public const byte msgSessionChanged = 8;

	public const byte msgCreateTunnel = 9;
	public const byte msgCreateTunnelReply = 10;
	public const byte msgDestroyTunnel = 11;
	public const byte msgIncomingTunnel = 12;
	
	public const byte msgCreateTicket = 13;
	public const byte msgCreateTicketReply = 14;
	public const byte msgGetTicketMatch = 15;
	public const byte msgGetTicketMatchReply = 16;
	public const byte msgDeleteTicket = 17;

	public const byte msgGetSessionList = 18;
	public const byte msgGetSessionListReply = 19;


	private MsgData() {}

	// Writing
	public static MsgData Write(byte msg) {
		MsgData instance = new MsgData();
		instance.stream = new MemoryStream();
		instance.writer = new BinaryWriter(instance.stream);
		instance.AddByte(msg);
		return instance;
	}

	public MsgData AddByte(byte v)
	{
		writer.Write(v);
		return this;
	}

	public MsgData AddInt(int v)
	{
		writer.Write(v);
		return this;
	}

	public MsgData AddString(string v)
	{
		// BinaryWriter rejects a null string, so null is written as an empty string.
		writer.Write(v != null ? v : string.Empty);
		return this;
	}

	public MsgData AddBool(bool v)
	{
		writer.Write(v);
		return this;
	}

	// Reading
	public static MsgData Read(byte[] bytes)
	{
		MsgData instance = new MsgData();
		instance.stream = new MemoryStream(bytes);
		instance.reader = new BinaryReader(instance.stream);
		return instance;
	}

	public byte GetByte()
	{
		return reader.ReadByte();
	}

	public int GetInt()
	{
		return reader.ReadInt32();
	}

	public string GetString()
	{
		return reader.ReadString();
	}

	public bool GetBool()
	{
		return reader.ReadBoolean();
	}

	/// <summary>
	/// Closing the writer also closes the stream, so ToBytes works once per instance;
	/// MemoryStream.ToArray still returns the data after the stream is closed.
	/// </summary>
	public byte[] ToBytes()
	{
		writer.Close();
		return stream.ToArray();
	}

	/// <summary>
	/// A reading instance has no writer, so only its stream is closed.
	/// </summary>
	~MsgData()
	{
		if (writer != null)
		{
			writer.Close();
		}
		stream.Close();
	}
}
