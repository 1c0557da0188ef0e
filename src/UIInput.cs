using UnityEngine;

/// <summary>
/// The menus' input: which cursors the UI follows (uiControl) and moving them each frame. With
/// ALL_CONTROL the main cursor hops between controls (focus) with any controller's stick; with
/// MAIN_POINTER it is a pointer moved by any controller; with PLAYER_POINTERS each player moves
/// their own pointer; with INPUT_CONFIG each configured controller hops through its own column.
/// A click is OK on the controller, or the mouse button.
/// </summary>
public class UIInput : MonoBehaviour
{
	public static UIInput instance;

	public static LLCursor mainCursor;

	public static UIControl uiControl = UIControl.NONE;

	/// <summary>Whether the system's mouse pointer shows.</summary>
	public static bool cursorVisible;

	private void Awake()
	{
		GameStates.CheckSingleton(this, ref instance);
	}

	/// <summary>Makes the main cursor and each player's cursor, once the UI root exists.</summary>
	public static void Init()
	{
		mainCursor = new LLCursor(null, "Main");
		Player.ForAll(delegate(Player player) {
			player.cursor = new LLCursor(player, "Player");
		});
	}

	public static UIControl GetControl()
	{
		return uiControl;
	}

	public static void SetControl(UIControl control)
	{
		uiControl = control;
		switch (control) {
		case UIControl.ALL_CONTROL:
			mainCursor.SetState(CursorState.FOCUS);
			break;
		case UIControl.MAIN_POINTER:
			mainCursor.SetState(CursorState.POINTER_IM);
			break;
		default:
			mainCursor.SetState(CursorState.HIDDEN);
			break;
		}
		if (control != UIControl.PLAYER_POINTERS) {
			Player.ForAll(delegate(Player player) {
				player.cursor.SetState(CursorState.HIDDEN);
			});
		}
		Player.UpdateLights();
	}

	/// <summary>A click on the controller: OK pressed (or held, for continuous), or the mouse button.</summary>
	public static bool HasClicked(Controller controller, bool onlyMouse = false, bool continuous = false)
	{
		if (!onlyMouse && (continuous ? controller.GetButton(InputAction.OK) : controller.GetButtonDown(InputAction.OK))) {
			return true;
		}
		return continuous ? controller.GetMouse() : controller.GetMouseDown();
	}

	public static void UpdateCursorSize()
	{
		if (mainCursor == null) {
			return;
		}
		mainCursor.ResizeHWCursor();
		Player.ForAll(delegate(Player player) {
			player.cursor.ResizeHWCursor();
		});
	}

	private void Update()
	{
		if (mainCursor == null || UIScreen.IsInTransition()) {
			return;
		}
		switch (uiControl) {
		case UIControl.ALL_CONTROL:
			MoveCursor(mainCursor, Controller.all, true);
			break;
		case UIControl.MAIN_POINTER:
			MoveCursor(mainCursor, Controller.all, false);
			break;
		case UIControl.PLAYER_POINTERS:
			Player.ForAll(delegate(Player player) {
				if (player.cursor.GetActive()) {
					MoveCursor(player.cursor, player.controller, false);
				}
			});
			break;
		case UIControl.INPUT_CONFIG:
			foreach (InputConfigController inputConfigController in GameStatesOptions.inputConfigControllers) {
				MoveCursor(inputConfigController.cursor, inputConfigController.controller, true);
			}
			break;
		}
	}

	private static void MoveCursor(LLCursor cursor, Controller controller, bool useFocus)
	{
		Vector2 move = controller.GetStick();
		if (useFocus) {
			if (cursor.focusedControl == null || !cursor.focusedControl.CanClick()) {
				UIScreen.SetDefaultFocus(cursor);
			}
		} else {
			move = cursor.ApplyAccel(move) * Platform.current.settingCursorSpeed * Time.deltaTime * cursor.GetHoverSlow();
		}
		cursor.Move(move, false, useFocus);
		cursor.CheckClickables();
	}
}
