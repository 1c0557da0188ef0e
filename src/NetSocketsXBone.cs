/// <summary>
/// Abstract NetSockets subclass adding nothing; socket and endpoint handling stay abstract.
/// </summary>
public abstract class NetSocketsXBone : NetSockets
{
	public NetSocketsXBone()
	{
	}
}
