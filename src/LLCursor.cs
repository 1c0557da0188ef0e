/*
 * Drives one menu cursor, owned by a player or shared when player is null. The cursor has four
 * modes: hidden, hardware mouse, a drawn UI image moved by stick or keys, or focus mode that jumps
 * between controls. Move picks the mode from the input and updates the screen-pixel position.
 * UpdateImagePosition and SetFocus draw from that position. CheckClickables then raycasts at it,
 * moves curHover with hover-out and hover events, and sends OnClick when the owning controller
 * clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class LLCursor {
	public LLClickable		curHover;
	public CursorState		state;
	public string			name;
	public InputConfigController inputConfigController;

	public LLClickable		focusedControl;

	Vector2					position;
	Image					image;
	Player					player;
	float					cursorScalePrev;
	Texture2D				texCursor;
	float					lastMoveTime;
	bool					wasMoving;
	/// <summary>
	/// Speed multiplier for stepped moves, raised while input is held and reset to 0.3 when it
	/// stops.
	/// </summary>
	float					accelKeysMove = 0.3f;
	List<RaycastResult>		raycastHits;

	public LLCursor( Player _player, string _name) {
		player		= _player;
		name		= _name;
		// A cursor without a player uses sprite index 4.
		var sprite	= Assets.GetMenuSprite( "_spriteCursors", player != null ? player.nr : 4 );
		image		= LLControl.CreateImage( UIScreen.GetUIUber(), sprite );
		if( player != null) {
			name += player.nr;
		}
		image.name	= "Cursor" + name;
		image.transform.localScale = 0.5f*Vector3.one;
		image.enabled = false;
		raycastHits	= new List<RaycastResult>(4);

		Reset();
	}

	public void Reset() {
		SetRelPos( 0.5f, 0.5f );
	}

	public void SetRelPos( float relX, float relY) {
		// Relative coordinates become pixels, e.g. 0.5, 0.5 on a 1920x1080 screen gives (960,
		// 540).
		position = new Vector2( relX * Screen.width, relY * Screen.height);
		if( UIScreen.activeCamera != null) {
			UpdateImagePosition();
		}
	}

	public void SetPos( Vector3 ui_pos, float dx, float dy) {
		if( UIScreen.activeCamera != null) {
			position = (Vector2)UIScreen.activeCamera.WorldToScreenPoint(ui_pos) + new Vector2( dx, dy);
			UpdateImagePosition();
		}
	}

	/// <summary>
	/// The multiplier grows by 1.5 per second held: after one second it is 0.3 + 1.5 = 1.8, so
	/// moves speed up the longer input is held.
	/// </summary>
	public Vector2 ApplyAccel( Vector2 move) {
		if( move == Vector2.zero) {
			accelKeysMove = 0.3f;
		} else {
			accelKeysMove += Time.deltaTime*1.5f;
		}
		return move*accelKeysMove;
	}

	public void Move( Vector2 move, bool mouseMoved, bool useFocus) {
		// Mouse movement wins over focus navigation, which wins over stepped pointer movement.
		if( mouseMoved) {
			SetState( CursorState.POINTER_HW);
			position	= Input.mousePosition;
		} else if( useFocus) {
			if( move != Vector2.zero) {
				SetState( CursorState.FOCUS);
			}
			// Zero moves still go through so UpdateControlFocus can clear wasMoving and allow an
			// instant next step.
			UpdateControlFocus( move);
		} else {
			if( move != Vector2.zero) {
				SetState( CursorState.POINTER_IM);
				position += move;
				// Keeps the cursor 4 px from the left and bottom edges and 5 px from the right and
				// top edges.
				position.x	= Mathf.Clamp( position.x, 4f, Screen.width  - 5f);
				position.y	= Mathf.Clamp( position.y, 4f, Screen.height - 5f);

				UpdateImagePosition();
			}
		}
	}

	public void MoveSetPos( Vector2 pos) {
		SetState( CursorState.POINTER_IM);
		position	= pos;
		position.x	= Mathf.Clamp( position.x, 4f, Screen.width  - 5f);
		position.y	= Mathf.Clamp( position.y, 4f, Screen.height - 5f);

		UpdateImagePosition();
	}

	void UpdateImagePosition() {
		if( UIScreen.activeCamera == null) {
			Debug.Log( "active cam null");
			return;
		}

		var viewport= UIScreen.activeCamera.ScreenToViewportPoint( position);
		// Viewport (0.5, 0.5) maps to (32, -32), and (0, 0) to (-608, -392).
		image.rectTransform.localPosition = new Vector2( 1280*(viewport.x - 0.5f) + 32, 720*(viewport.y - 0.5f) - 32);
	}

	public void SetState( CursorState _cursorState) {
		if( state == _cursorState) {
			return;
		}

		// Leaving hardware mode restores the default cursor and hides it before the new state is
		// applied.
		if( state == CursorState.POINTER_HW) {
			Cursor.SetCursor( null, Vector2.zero, CursorMode.Auto);
			Cursor.visible = false;
			UIInput.cursorVisible = false;
		}

		state = _cursorState;
		if( state == CursorState.HIDDEN) {
			image.enabled = false;
		} else if( state == CursorState.FOCUS) {
			image.enabled = false;
		} else if( state == CursorState.POINTER_HW) {
			ResizeHWCursor();
			image.enabled = false;
			Cursor.visible = true;
			UIInput.cursorVisible = true;
		} else if( state == CursorState.POINTER_IM) {
			UpdateImagePosition();
			image.enabled = true;
		}
	}

	public CursorState GetState() {
		return state;
	}

	public void ResizeHWCursor() {
		if( state != CursorState.POINTER_HW) {
			return;
		}

		float scale = UIScreen.GetResolutionScale()*0.5f;
		// Cursor scaling resulted in blurry artifacts, so a scale near 1 is snapped to 1
		if( scale > 0.9f && scale < 1.1f) {
			scale = 1f;
		}
		// The texture is only reloaded or rescaled when the scale changed or none is loaded yet; a
		// cursor without a player loads the name without a number suffix.
		if( scale != cursorScalePrev || texCursor == null) {
			Texture2D tex = Assets.LoadFromBundle<Texture2D>( (Bundle)BundleType.MENU, "_texCursor" + (player != null ? player.nr.ToString() : string.Empty), false);
			if( scale > 0.9f && scale < 1.1f) {
				texCursor = tex;
			} else {
				texCursor = Assets.ScaleTexture( tex, scale, true);
			}
			cursorScalePrev = scale;
		}
		Cursor.SetCursor( texCursor, new Vector2(0,0), CursorMode.ForceSoftware);
	}

	public void BringToFront() {
		if( image != null) {
			image.transform.SetAsLastSibling();
		}
	}

	public Vector2 GetPosition() {
		return position;
	}

	void UpdateControlFocus( Vector2 move) {
		// Event triggers
		bool shouldMove	= true;
		if( move == Vector2.zero) {
			wasMoving	= false;
			shouldMove	= false;
		}
		// A held direction steps again only after 0.23 s, while a fresh press after release moves
		// at once.
		if( wasMoving && (lastMoveTime > Time.time - 0.23f)) {
			shouldMove	= false;
		}

		bool handled	= false;
		UIScreen.AllActiveScreens(
			(ScreenBase screen) => {
				// The first screen that handles the move stops later screens from being asked;
				// screens are asked even when shouldMove is false.
				if( !handled && screen.DirectMove( move, curHover, shouldMove)) {
					handled = true;
				}
			}
		);
		if( !shouldMove) {
			return;
		} else {
			wasMoving	= true;
			lastMoveTime= Time.time;
			if( handled) {
				return;
			}
		}

		var ctrls	= new List<LLClickable>(20);
		// Whichever axis is larger decides the direction, and a tie counts as horizontal.
		bool vert	= Mathf.Abs(move.y) > Mathf.Abs(move.x);

		UIScreen.AllActiveScreens(
			(ScreenBase screen) => {
				screen.GetControls( ref ctrls, vert, curHover, this);
			}
		);

		// Up and right keep the list order; down and left reverse it, so the forward walk below
		// goes the other way.
		if( (vert && move.y > 0) || (!vert && move.x < 0)) {
			ctrls.Reverse();
		}
		// IndexOf gives -1 when curHover is not in the list, so the walk starts at index 0. The
		// modulo wraps, each control is tried once, and curHover comes last; an empty list skips
		// the loop.
		int curIndex= ctrls.IndexOf( curHover);
		for( int i=1; i<ctrls.Count + 1; i++) {
			var ctrl	= ctrls[(curIndex + i) % ctrls.Count];
			if( SetFocus( ctrl)) {
				var btn = ctrl as LLButton;
				if( btn != null && btn.soundHover) {
					AudioHandler.PlayMenuSfx( Sfx.MENU_SCROLL);
				}
				break;
			}
		}
	}

	public bool SetFocus( LLClickable ctrl) {
		// Fails outside focus mode, for controls that cannot be clicked, or with no active camera,
		// leaving focus unchanged.
		if( state != CursorState.FOCUS || !ctrl.CanClick() || UIScreen.activeCamera == null) {
			return false;
		}
		position		= ctrl.transform.position;
		position		= UIScreen.activeCamera.WorldToScreenPoint( position);
		focusedControl	= ctrl;
		
		UpdateImagePosition();
		return true;
	}

	public void CheckClickables() {
		// Set curHover
		var isAI	= player == null;
		// Hover and click events get the player number, or -1 for a cursor without a player.
		int i		= !isAI ? player.nr : -1;
		LLClickable newCurHover = null;
		bool applyNewCurHover	= true;
		var data	= new PointerEventData( EventSystem.current);
		data.position = GetPosition();
		raycastHits.Clear();
		EventSystem.current.RaycastAll( data, raycastHits);

		// In focus mode the hover follows focusedControl rather than the raycast, and a control
		// that can no longer be clicked is dropped.
		if( state == CursorState.FOCUS) {
			if( curHover != null && !curHover.CanClick()) {
				if( focusedControl == curHover) {
					focusedControl = null;
				}
				curHover	= null;
			}
			if( curHover == focusedControl) {
				applyNewCurHover = false;
			} else {
				newCurHover = focusedControl;
			}
		} else {
			// Sorted by depth descending so the topmost hit is checked first.
			raycastHits.Sort(
				(RaycastResult x, RaycastResult y) => {
					return y.depth - x.depth;
				}
			);
			for( int k=0; k<raycastHits.Count; k++) {
				var ltrl= raycastHits[k].gameObject.GetComponentInParent<LLClickable>();
				if( ltrl != null && ltrl.CanClick()) {
					if( state == CursorState.POINTER_HW && ltrl.ignoreMouseHover) {
						continue;
					}
						
					// Hitting the current hover keeps it without events. If no clickable control
					// is hit at all, curHover is cleared with OnHoverOut.
					if( ltrl == curHover) {
						applyNewCurHover = false;
					} else {
						newCurHover	= ltrl;
						break;
					}
				}
			}
		}

		// When the cursor moves over a label and then back over a control, curHover will not change
		//   however, there was an onHoverOut event in between; this bool corrects for this
		if( !applyNewCurHover) {
			newCurHover	= null;
		}

		if( applyNewCurHover) {
			if( curHover != null) {
				curHover.OnHoverOut( i);
			}
			curHover = newCurHover;
			if( curHover != null) {
				curHover.OnHover( i);
			}
		}

		// Detect click
		if( curHover != null) {
			int id	= i;
			var continuous = curHover.continuousClick;
			bool clicked = false;
			if( isAI) {
				// A cursor without a player clicks from any controller, or in input-config mode
				// from that controller, whose number then becomes the click id.
				if( UIInput.uiControl == UIControl.ALL_CONTROL || UIInput.uiControl == UIControl.MAIN_POINTER) {
					if( UIInput.HasClicked( (Controller.all), false, continuous)) {
						clicked = true;
					}
				} else if( UIInput.uiControl == UIControl.INPUT_CONFIG) {
					var ctrl	= inputConfigController.controller;
					clicked = UIInput.HasClicked( (ctrl), false, continuous);
					id		= ctrl.GetNr(false);
				} else {
					Debug.LogError( "Shouldn't happen  " + UIInput.uiControl);
				}
			} else {
				clicked = UIInput.HasClicked( player.controller, false, continuous);
			}
			if( clicked) {
				curHover.OnClick( id);
			}
		}
	}

	/// returns: true if transitioned from inactive to active (focus GainControl would be handled here)
	public bool SetActive( bool active) {
		// Outside player-pointer mode this does nothing. Deactivating sends OnHoverOut with -1 and
		// hides the cursor.
		if( UIInput.uiControl != UIControl.PLAYER_POINTERS) {
			return false;
		}

		if( active) {
			if( state != CursorState.POINTER_IM) {
				SetState( CursorState.POINTER_IM);
				return true;
			}
		} else {
			if( curHover != null) {
				curHover.OnHoverOut( -1);
			}
			curHover = null;
			SetState( CursorState.HIDDEN);
		}
		return false;
	}

	public bool GetActive() {
		if( UIInput.uiControl != UIControl.PLAYER_POINTERS) {
			return false;
		}
		return state != CursorState.HIDDEN;
	}

	public float GetHoverSlow() {
		// Controls flagged slowCursor make the cursor move at 0.4 of normal speed.
		if( curHover == null || !curHover.slowCursor) {
			return 1f;
		}
		return 0.4f;
	}
}
