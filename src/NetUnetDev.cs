using UnityEngine.Networking;


public class NetUnetDev : NetUnet
{
	public NetUnetDev() {}

	protected override void AddSocket(ConnectionConfig connConfig, int nConnections, UnetSocket.OnReceive onReceive, UnetSocket.OnTimeOut onTimeOut)
	{
		unetSocket = new UnetSocket("NetUnetDev");

		HostTopology topology = new HostTopology(connConfig, nConnections);

		int portAt = MatchMakerClient.myMachine.portListenSockets;
		
		unetSocket.Start(topology, portAt, onReceive, onTimeOut);
	}

	protected override int CreateConnection(string peerId, out NetworkError networkError)
	{
		PlatformDev platformDev = Platform.current as PlatformDev;
		if (platformDev == null)
		{
			networkError = NetworkError.Ok;
			UnityEngine.Debug.LogError("NetUnetDev.CreateConnection: don't know how to create a connection for this platform");
			// Returning 0 with NetworkError.Ok makes Connect treat this as a failure without
			// logging a network error.
			return 0;
		}
		int port = platformDev.GetPort(peerId);

		return unetSocket.Connect("127.0.0.1", port, out networkError);
	}
}
