/// <summary>
/// Holds a world snapshot tagged with a frame. It serializes the snapshot through SendableState,
/// either as a rolling hash or as a full value list for diffing.
/// </summary>
public class FrameState : FrameObject
{
	public FrameState(WorldData _worldData, int _frame)
	{
		this.worldData = _worldData;
		this.frame = _frame;
	}

	public SendableState GetSendableState()
	{
		SendableState sendableState = new SendableState();
		this.worldData.Pack(sendableState, false);
		return sendableState;
	}

	public SendableStateExtensive GetSendableStateExtensive()
	{
		SendableStateExtensive sendableStateExtensive = new SendableStateExtensive();
		this.worldData.Pack(sendableStateExtensive, true);
		return sendableStateExtensive;
	}

	public int GetCrc()
	{
		// Zero doubles as "not computed", so a state whose hash really is 0 is rehashed on every
		// call.
		if (this.crc != 0)
		{
			return this.crc;
		}
		this.crc = this.GetSendableState().GetCrc();
		return this.crc;
	}

	private int crc;

	public WorldData worldData;
}
