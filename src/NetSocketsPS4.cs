/// <summary>
/// NetSockets base that only adds the constant UDPP2P_VPORT for subclasses.
/// </summary>
public abstract class NetSocketsPS4 : NetSockets
{
	public const int UDPP2P_VPORT = 3658;

	public NetSocketsPS4()
	{
	}
}
