/*
 * Drives the outfit-unlock screen for one character: a list of outfit buttons, a rotatable 3D
 * preview of the outfit, pose buttons, price tags for outfits that can be bought, and a buy
 * button. Clicks and hovers are not resolved here. They are forwarded as SEL_SKIN and HOVER_SKIN
 * messages carrying the outfit index, with -1 meaning the buy button. InitSkinButtons must run
 * before ShowCharacter, UpdateUnlockedSkins or GetControls, because they all read btSkins.
 * Rotation is a velocity that input adds to and that DoUpdate integrates and damps each frame. It
 * reaches the camera only after the preview model's load callback has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenUnlocksSkins : ScreenBase
{
	public LLButton btFirstButton;
	public LLButton btCharacterRender;
	public CharacterModel previewModel;
	public ModelPreviewUI characterRenderer;
	public GameObject obFirstButton;
	public GameObject pfPriceButton;
	public GameObject obBuyButton;
	public GameObject characterBackdrop;
	public LLButton btRotateCW;
	public LLButton btRotateCCW;
	public LLSelectionButton btPose1;
	public LLSelectionButton btPose2;
	public LLSelectionButton btPose3;
	public TMPro.TextMeshProUGUI lbCurrency;

	[Header("Outfit List Settings")]
	public float rowYOffset;

	public float rowXOffset;
	public LLButton[] btSkins;

	private Vector2 velocity;
	public float maxRotationSpeed = 10f;
	private Vector2 rotation;
	private Vector2 prevMousePos;
	private Vector3 pivotPosition;
	private Character character = Character.NONE;
	private Transform camTransform;
	private int curPose = 1;
	private Dictionary<CharacterVariant, GameObject> priceButtons = new Dictionary<CharacterVariant, GameObject>();
	private bool inverseXRotation;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		// Moves the backdrop under the menu's background overlay, keeping its world position, and
		// makes it the first child so it draws behind the overlay's other children; OnClose moves
		// it back.
		characterBackdrop.transform.SetParent(GameStatesUnlocks.screenMenu.tfBackgroundOverlay, true);
		characterBackdrop.transform.SetAsFirstSibling();

		btFirstButton.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_SKIN, playerNr, 0);
		};

		btFirstButton.onHover = delegate(int playerNr)
		{
			GameStates.Send(Msg.HOVER_SKIN, playerNr, 0);
		};
		btRotateCW.onClick = delegate(int playerNr)
		{
			SetPreviewRotation(new Vector2(-2f, 0));
		};
		// The rotate buttons are wired but hidden, so rotation comes from dragging, the express
		// buttons and DirectMove.
		btRotateCW.visible = btRotateCCW.visible = false;
		btRotateCCW.onClick = delegate(int playerNr)
		{
			SetPreviewRotation(new Vector2(2.0f, 0));
		};

		btPose1.onClick = delegate(int playerNr)
		{
			SelPose(1);
		};
		btPose2.onClick = delegate(int playerNr)
		{
			SelPose(2);
		};
		btPose3.onClick = delegate(int playerNr)
		{
			SelPose(3);
		};

		btCharacterRender.onClick = delegate(int playerNr)
		{
			// Adds the mouse movement since prevMousePos was last stored, scaled by 0.03; a
			// 100-pixel drag adds 3 to velocity.
			velocity += ((Vector2)Input.mousePosition - prevMousePos) * 3 / 100;
		};

		LLButton btBuyButton = obBuyButton.GetComponent<LLButton>();
		btBuyButton.SetTextCode("UNLOCKS_BT_BUY");
		btBuyButton.onClick = delegate(int playerNr)
		{
			// -1 stands for the buy button rather than an outfit index.
			GameStates.Send(Msg.SEL_SKIN, playerNr, -1);
		};

		SetCurrencyText(lbCurrency);

		base.OnOpen(screenTypePrev);
	}

	public void InitSkinButtons(Character c)
	{
		character = c;
		// Slot 0 reuses btFirstButton, whose handlers OnOpen set, so OnOpen must have run before
		// this.
		btSkins = new LLButton[Progress.MaxSkinToShowForUnlocking(character)];
		btSkins[0] = btFirstButton;

		for (int i = 1; i < btSkins.Length; i++)
		{
			GameObject btnAsGameObject = Instantiate(obFirstButton, base.transform, true);
			// Each clone is placed i row offsets from the template; with rowYOffset -40, the
			// button at i 2 sits 80 units below it.
			btnAsGameObject.transform.localPosition += new Vector3(i * rowXOffset, i * rowYOffset, 0);
			LLButton btn = btnAsGameObject.GetComponentInChildren<LLButton>();

			btSkins[i] = btn;
			// Copies i because a for loop's variable is shared by all iterations; capturing i
			// directly would make every handler send the loop's final value.
			int skinIndex = i;
			btSkins[i].onClick = delegate(int playerNr)
			{
				GameStates.Send(Msg.SEL_SKIN, playerNr, skinIndex);
			};
			btSkins[i].onHover = delegate(int playerNr)
			{
				GameStates.Send(Msg.HOVER_SKIN, playerNr, skinIndex);
			};
			((LLSelectionButton)btSkins[i]).onClickWhenAlreadySelected = delegate(int playerNr)
			{
				// Clicking an outfit that is already selected acts as pressing the buy button.
				obBuyButton.GetComponent<LLButton>().onClick.Invoke(playerNr);
			};
		}

		btSkins[0].SetText("standard outfit", -1);
		for (int i = 0; i < btSkins.Length; i++)
		{
			btSkins[i].SetFontSize(18);
		}

		// Hovers, selects and unhovers the first button as player 0 so the list opens with the
		// standard outfit marked selected.
		btFirstButton.OnHover(0);
		((LLSelectionButton)btFirstButton).SetSelected();
		btFirstButton.OnHoverOut(0);
	}

	public override void OnClose(ScreenType screenTypeNext)
	{
		characterBackdrop.transform.SetParent(base.transform, true);
		base.OnClose(screenTypeNext);
	}

	private void SetPreviewRotation(Vector2 pRotation)
	{
		// camTransform is null until OnCharacterPreviewLoaded runs, so input before that only
		// accumulates in rotation.
		if (camTransform != null)
		{
			if (inverseXRotation)
			{
				pRotation.x *= -1;
			}
			// Resetting to the local origin on each call makes pRotation an absolute angle rather
			// than a step: the camera orbits x degrees around the model's up axis, then tilts -y
			// degrees around its own new right axis.
			camTransform.localRotation = Quaternion.identity;
			camTransform.localPosition = Vector3.zero;
			// pivotPosition is stored relative to this screen, so adding transform.position gives
			// the root child's world position.
			camTransform.RotateAround(pivotPosition + this.transform.position, previewModel.curModel.transform.up, pRotation.x);
			camTransform.RotateAround(pivotPosition + this.transform.position, camTransform.right, -pRotation.y);
		}
	}

	public override void UpdateText()
	{
		base.UpdateText();
	}

	public override void DoUpdate()
	{
		base.DoUpdate();

		if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
		{
			//rough model rotation
			if (Controller.all.GetButton(InputAction.EXPRESS_LEFT))
			{
				velocity += new Vector2(-0.2f, 0f);
			}
			if (Controller.all.GetButton(InputAction.EXPRESS_RIGHT))
			{
				velocity += new Vector2(0.2f, 0f);
			}
			if (Controller.all.GetButton(InputAction.EXPRESS_UP))
			{
				velocity += new Vector2(0f, 0.2f);
			}
			if (Controller.all.GetButton(InputAction.EXPRESS_DOWN))
			{
				velocity += new Vector2(0f, -0.2f);
			}

			//pose selection
			if (Controller.all.GetButtonDown(InputAction.SHLEFT))
			{
				// SHLEFT steps backward through the three poses (curPose 1 gives 2 % 3 + 1 = 3,
				// then 2, then 1), while SHRIGHT steps forward from 1 to 2 to 3 and back to 1.
				SelPose((curPose + 1) % 3 + 1);
			}
			if (Controller.all.GetButtonDown(InputAction.SHRIGHT))
			{
				SelPose((curPose) % 3 + 1);
			}
		}
		else
		{
			prevMousePos = Input.mousePosition;
			// Refreshing prevMousePos on every non-FOCUS frame lets the drag handler measure
			// movement since the last update; the clamp caps speed at maxRotationSpeed, which
			// defaults to 10.
			velocity = Vector2.ClampMagnitude(velocity, maxRotationSpeed);
		}
		rotation += velocity;

		// Tilt stays within 25 degrees either way and, unless the left mouse button is held, eases
		// 10% back toward level each frame.
		rotation.y = Mathf.Clamp(rotation.y, -25, 25);
		if (!Input.GetMouseButton(0))
		{
			rotation.y *= 0.90f;
		}

		SetPreviewRotation(rotation);
		// With 0.9 damping, one impulse v turns the model about 10v in total (v + 0.9v + 0.81v and
		// so on), so one frame of an express button, 0.2, adds about 2 degrees.
		velocity *= 0.9f;
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		for (int i = 0; i < btSkins.Length; ++i)
		{
			list.Add(btSkins[i]);
		}
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return btFirstButton;
	}

	/// <summary>
	/// Clearing camTransform stops rotation until the new model's load callback runs. The labels
	/// use the stored character field rather than pCharacter.
	/// </summary>
	public void ShowCharacter(Character pCharacter, CharacterVariant pCharacterVariant, bool resetPose)
	{
		previewModel.SetVisible(true);
		previewModel.characterRenderer = characterRenderer;
		camTransform = null;
		previewModel.SetCharacterUnlockSkinsScreen(pCharacter, pCharacterVariant, delegate
		{
			OnCharacterPreviewLoaded(resetPose);
		});
		velocity = Vector2.zero;

		for (int i = 1; i < btSkins.Length; i++)
		{
			btSkins[i].SetText(Progress.SkinName(character, i), -1);
		}
	}

	public void OnCharacterPreviewLoaded(bool pResetPose)
	{
		camTransform = previewModel.GetComponentInChildren<Camera>().transform;
		inverseXRotation = previewModel.GetComponentInChildren<CharacterPoseCamera>().flipHorizontal;
		pivotPosition = previewModel.curModel.transform.Find("root").transform.position - this.transform.position;

		// Reapplies the accumulated rotation so switching outfits keeps the current viewing angle.
		SetPreviewRotation(rotation);
		//pose selection
		if (pResetPose)
		{
			SelPose(1);
		}
		else
		{
			SelPose(curPose);
		}

		previewModel.SetTeamOutlineActive(false);
	}

	public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
	{
		// Horizontal-dominant moves spin the model and are consumed. A move of (1, 0.5) adds 0.3
		// to velocity.x and returns true, while (0.2, 1), or any move with zero x, returns false.
		if (move.x != 0 && Mathf.Abs(move.x) >= Mathf.Abs(move.y))
		{
			velocity.x += move.x * 0.3f;
			return true;
		}
		return false;
	}

	public void ShowBuyButton(bool pShow)
	{
		obBuyButton.SetActive(pShow);
	}

	public void UpdateUnlockedSkins(Character pCharacter)
	{
		if (pCharacter == Character.PONG)
		{
			// For PONG, MODEL_ALT2 becomes buyable once every outfit above it is unlocked, and its
			// button is relabelled from Progress.SkinName.
			if (!Progress.IsUnlocked(pCharacter, CharacterVariant.MODEL_ALT2)
				&& Progress.AllOutfitsAboveModelAlt2AreUnlocked(pCharacter)
				)
			{
				Progress.SetAvailableforUnlocking(pCharacter, CharacterVariant.MODEL_ALT2);
				btSkins[(int)CharacterVariant.MODEL_ALT2].SetText(Progress.SkinName(Character.PONG, (int)CharacterVariant.MODEL_ALT2), -1);
			}
		}

		character = pCharacter;
		SetCurrencyText(lbCurrency);
		// Tags are created whenever the dictionary is empty; otherwise a call only hides tags
		// whose variant is now unlocked and never adds or reshows one.
		if (priceButtons.Values.Count == 0)
		{
			for (int i = 0; i < btSkins.Length; i++)
			{
				// Button index i is read as a CharacterVariant, so the list order follows the
				// enum's values.
				CharacterVariant pCharacterVariant = (CharacterVariant)i;
				if (!Progress.IsUnlocked(pCharacter, pCharacterVariant) && Progress.IsAvaliableForUnlocking(pCharacter, pCharacterVariant))
				{
					GameObject prefab = Instantiate(pfPriceButton, btSkins[i].transform.parent, false);
					// The tag sits 235 units to the right of its outfit button and mirrors that
					// button's hover state.
					prefab.transform.localPosition = new Vector3(235f, 0f, 0f);
					LLButton btPrice = prefab.GetComponentInChildren<LLButton>();
					btSkins[i].onHover += delegate (int playerNr)
					{
						btPrice.OnHover(playerNr);
					};
					btSkins[i].onHoverOut += delegate (int playerNr)
					{
						btPrice.OnHoverOut(playerNr);
					};
					btPrice.SetText(Progress.GetCost(pCharacter, pCharacterVariant).ToString(), -1);

					priceButtons.Add(pCharacterVariant, prefab);
				}
			}
		}
		else
		{
			foreach (KeyValuePair<CharacterVariant, GameObject> button in priceButtons)
			{
				SetCurrencyText(lbCurrency);
				if (Progress.IsUnlocked(pCharacter, button.Key))
				{
					button.Value.SetActive(false);
				}
			}
		}
	}

	public override void SetActive(bool _active)
	{
		velocity = Vector2.zero;
		// Resetting velocity and the stored mouse position avoids a spin or drag jump from input
		// gathered while the screen was inactive.
		prevMousePos = Input.mousePosition;

		base.SetActive(_active);
	}

	private void SelPose(int pose)
	{
		(pose == 1 ? btPose1 : pose == 2 ? btPose2 : btPose3).SetSelected();
		previewModel.Play("outfitPose" + pose);
		curPose = pose;
	}
}
