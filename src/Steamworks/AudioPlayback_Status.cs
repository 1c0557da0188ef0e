/*
 * Steam audio playback states, with Undefined first at value zero.
 */
namespace Steamworks
{
	public enum AudioPlayback_Status
	{
		AudioPlayback_Undefined,
		AudioPlayback_Playing,
		AudioPlayback_Paused,
		AudioPlayback_Idle
	}
}
