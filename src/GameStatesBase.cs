using System.Collections;

/// <summary>
/// A handler of some of the game's states: GameStates runs CExitState of the state left and
/// CNewState of the state entered, CAbortState when a state is broken off, UpdateState every frame
/// of its state, and hands it the messages sent while its state is current.
/// </summary>
public abstract class GameStatesBase : KoroutineBehaviour
{
	public abstract IEnumerator CNewState(GameState oldState, GameState newState);

	public abstract IEnumerator CExitState(GameState oldState, GameState newState);

	public abstract IEnumerator CAbortState(GameState state);

	public abstract void UpdateState(GameState state);

	/// <summary>Returns whether the message was taken.</summary>
	public abstract bool ProcessMsg(GameState state, Message message);
}
