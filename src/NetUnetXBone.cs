/*
 * Abstract NetUnet subclass adding nothing; socket creation and connecting stay abstract.
 */
using UnityEngine.Networking;


public abstract class NetUnetXBone : NetUnet
{
	public NetUnetXBone() {}
}
