/*
 * Wraps a host socket of Unity's low-level NetworkTransport API; instances share a static list and
 * one static receive buffer. Start adds the host, registers the socket and calls
 * NetworkTransport.Init when it is the first socket. Stop removes the host and calls Shutdown when
 * it was the last, so the transport stays up while any socket is active. The static Update drains
 * every pending event and hands each to the socket whose host id matches, through its receive or
 * timeout callback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Net;

public class UnetSocket {
	#region Init
	
	/// <summary>
	/// Shared by all sockets and reallocated by every constructor at P2P.messageBufferSize; Update
	/// receives into it, so data passed to a callback is overwritten by the next event.
	/// </summary>
	static byte[] messageBuffer;
	private int socketId;
	private string socketDescription;

    public delegate bool OnReceive(int connectionId, NetworkEventType networkEvent, byte[] data, int dataSize);
    public delegate void OnTimeOut(int connectionId);

    OnReceive onReceive;
    OnTimeOut onTimeOut;

    /// <summary>
    /// Private so every socket is created with a description for its log lines.
    /// </summary>
    UnetSocket() {
	}
	
	public UnetSocket(string _description) {
		messageBuffer = new byte[ P2P.messageBufferSize ];
		socketDescription = _description;
	}

    public bool active { get; private set; }

    #endregion
	
	#region Start / Stop UNET
	
	public void Start(HostTopology _topology, int _port, OnReceive _onReceive, OnTimeOut _onTimeOut) {
		if( active ) {
			Debug.LogError( "MultiTransport.Start: already started");
			return;
		}
		if( sockets.Count == 0 ) {
			NetworkTransport.Init();
		}
		Debug.Log( "Starting UnetSocket on port " + _port);
		onReceive = _onReceive;
		onTimeOut = _onTimeOut;
		socketId = NetworkTransport.AddHost( _topology, _port);
		// A failed AddHost leaves the socket inactive and unregistered, and shuts the transport
		// down again if no other socket holds it.
		if( socketId < 0 ) {
			LogError("couldn't add host on port " + _port);
			if( sockets.Count == 0 ) {
				NetworkTransport.Shutdown();
			}
			return;
		}
        sockets.Add(this);
        active = true;
	}
	
	public void Stop() {
		if( !active ) {
			Debug.LogError( "MultiTransport.Stop: wasn't started" );
			return;
		}
		NetworkTransport.RemoveHost( socketId);
		socketId = -1;
		sockets.Remove(this);
		active = false;
		if( sockets.Count == 0) {
			NetworkTransport.Shutdown();
		}
	}
	
	#endregion
	
	#region Connections
	
	public int Connect(string ip, int port) {
        NetworkError err;
        int connId = Connect(ip, port, out err);
		// A returned id of 0 is treated as a failure as well, and any failure returns 0.
		if( err != NetworkError.Ok || connId == 0) {
			LogWarning("couldn't connect to " + ip + ":" + port + ", " + err);
			connId = 0;
		}
		return connId;
	}
	
    public int Connect(string ip, int port, out NetworkError networkError) {
        byte err;
        // Passes 0 as the exception connection id.
        int connId = NetworkTransport.Connect(socketId, ip, port, 0, out err);
        networkError = (NetworkError)err;
        return connId;
    }

    public int Connect(EndPoint endpoint, out NetworkError networkError) {
        byte err;
        int connId = NetworkTransport.ConnectEndPoint(socketId, endpoint, 0, out err);
        networkError = (NetworkError)err;
        return connId;
	}
	
    public NetworkError Disconnect(int connectionId) {
	    byte err;
	    NetworkTransport.Disconnect(socketId, connectionId, out err);
        return (NetworkError)err;
	}
	
	#endregion
	
	#region Update

    public static void Update()
    {
        // The loop repeats until Receive reports Nothing, so one call handles every queued event,
        // and an error that comes with a Nothing event is still dispatched before the loop ends.
        // An Ok event goes to onReceive, and a false return or a missing callback is logged;
        // Timeout goes to onTimeOut; other errors are only logged.
        if (sockets.Count == 0) return;
        int recHostId;
        int connectionId;
        int channelId;
        int dataSize;
        byte err;
        NetworkEventType recData = NetworkEventType.Nothing;
        do
        {
            recData = NetworkTransport.Receive(out recHostId, out connectionId, out channelId, messageBuffer, messageBuffer.Length, out dataSize, out err);
            NetworkError networkErr = (NetworkError)err;
            if (networkErr != NetworkError.Ok || recData != NetworkEventType.Nothing)
            {
                // Events for a host id not in the list are logged and dropped.
                UnetSocket thisOne = GetSocket(recHostId);
                if (thisOne == null)
                {
                    Debug.LogError("UnetSocket: don't know id " + recHostId);
                }
                else if (networkErr == NetworkError.Ok)
                {
                    bool handled = false;
                    if (thisOne.onReceive != null)
                    {
                        handled = thisOne.onReceive(connectionId, recData, messageBuffer, dataSize);
                    }
                    if (!handled)
                    {
                        thisOne.LogWarning("unhandled event " + recData);
                    }
                }
                else if (networkErr == NetworkError.Timeout)
                {
                    if (thisOne.onTimeOut != null)
                    {
                        thisOne.onTimeOut(connectionId);
                    }
                }
                else
                {
                    thisOne.LogWarning("received error " + networkErr);
                }
            }
        } while (recData != NetworkEventType.Nothing);
    }
	
	#endregion
	
	#region Send / Receive
	
	public NetworkError Send( int connectionId, int channelId, byte[] bytes ) {
        if (!active)
        {
			LogError("can't send, not active");
			return NetworkError.WrongOperation;
		}
		// Messages longer than P2P.messageBufferSize, the size of the shared receive buffer, are
		// refused.
		if( bytes.Length > P2P.messageBufferSize ) {
			LogError("can't send, message too long");
			return NetworkError.MessageToLong;
		}
		byte err;
		NetworkTransport.Send( socketId, connectionId, channelId, bytes, bytes.Length, out err);
        return (NetworkError)err;
	}
	
	/// <summary>
	/// Gets the current estimated round trip time to the host.
	/// </summary>
	/// <returns>Estimated round trip time (in seconds).</returns>
	/// <param name="connectionId">The id of the connection</param>
	public float GetCurrentRtt( int connectionId ) {
        if (!active)
        {
			LogError("can't get rtt, not active");
			// An inactive socket reports one second instead of querying the transport.
			return 1.0f;
		}
		byte err;
		// NetworkTransport gives milliseconds, so 150 becomes 0.15 seconds; on error the value is
		// still returned after logging.
		float rtt = NetworkTransport.GetCurrentRTT( socketId, connectionId, out err) / 1000.0f;
		NetworkError networkError = (NetworkError) err;
		if( networkError != NetworkError.Ok ) {
			LogError("couldn't get rtt, " + networkError);
		}
		return rtt;
	}
	
	#endregion
	
	#region Logging
	
	private void LogError( string err) {
		Debug.LogError( "UnetSocket [" + socketDescription + "]: " + err );
	}
	
	private void LogWarning( string warning ) {
		Debug.LogWarning( "UnetSocket [" + socketDescription + "]: " + warning );
	}
	
	#endregion
	
	#region Internal
	
	/// <summary>
	/// Holds the started sockets; its count drives transport Init and Shutdown, and GetSocket
	/// searches it linearly.
	/// </summary>
	private static List<UnetSocket> sockets = new List<UnetSocket>();
	
	private static UnetSocket GetSocket( int id ) {
		foreach( UnetSocket thisOne in sockets ) {
			if( thisOne.socketId == id )
				return thisOne;
		}
		return null;
	}

	#endregion
}
