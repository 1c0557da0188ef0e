/*
 * Abstract NetUnet subclass adding nothing; socket creation and connecting stay abstract.
 */
using UnityEngine.Networking;


public abstract class NetUnetPS4 : NetUnet
{
	public NetUnetPS4() {}
}
