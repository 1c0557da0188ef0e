/*
 * Wraps a Rewired player in a small value type that classifies it as none, mouse/keyboard,
 * joystick or "all", and routes stick, button, mouse, rumble and mapping queries through that
 * classification. The constructor derives the type from the player id. The all, none and
 * mouseKeyboard instances are built lazily from InputHandler's players on first access. For the
 * "all" type, input calls resolve to whichever player owns the last active Rewired controller,
 * cached in static fields shared by every instance; GetMap's "all" branch reads that cache, so an
 * input query must have filled it first.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

public partial struct Controller {

  private ControllerType controllerType;
  private Rewired.Player rePlayer;

  /// <summary>
  /// Player id 0 maps to MOUSE_KEYBOARD, ids above 100 map to ALL, and anything else maps to
  /// JOYSTICK (for example, id 3 gives JOYSTICK); a null player gives NONE with a warning.
  /// </summary>
  public Controller (Rewired.Player _rePlayer) {
    if (_rePlayer == null) {
      Debug.LogWarning ("Controller constructor: rePlayer is null");
      controllerType = ControllerType.NONE;
    } else if (_rePlayer.id == 0) {
      controllerType = ControllerType.MOUSE_KEYBOARD;
    } else if (_rePlayer.id > 100) {
      controllerType = ControllerType.ALL;
    } else {
      controllerType = ControllerType.JOYSTICK;
    }
    rePlayer = _rePlayer;
  }


  // static stuff to work around struct restrictions

  private static Rewired.Controller allCurController;
  /// <summary>
  /// Shared by all instances: GetInputPlayer writes these fields and GetMap's ALL branch reads
  /// them.
  /// </summary>
  private static Rewired.Player     allCurRePlayer;

  private static bool staticsInited;
  /// <summary>
  /// Filled once by CheckStatics; mNone uses the parameterless struct constructor, so its rePlayer
  /// is null.
  /// </summary>
  private static Controller mAll, mNone, mMouseKeyboard;


  public static Controller all {
    get {
      CheckStatics ();
      return mAll;
    }
  }

  public static Controller none {
    get {
      CheckStatics ();
      return mNone;
    }
  }

  public static Controller mouseKeyboard {
    get {
      CheckStatics ();
      return mMouseKeyboard;
    }
  }

  //------------------------------------------------------------------------

  private static void CheckStatics () {
    // Runs only once, so the cached copies keep the players InputHandler held at first access.
    if (!staticsInited) {
      mNone = new Controller ();
      mAll = new Controller (InputHandler.rePlayerSystem);
      mMouseKeyboard = new Controller (InputHandler.rePlayerMouseKeyboard);
      staticsInited = true;
    }
  }

  /// <summary>
  /// A joystick whose Joystick id is 2 and whose player id is 3 prints "Joy2 R3"; "Joy?" means
  /// InputHandler found no joystick for the player.
  /// </summary>
  public override string ToString() {
    System.Text.StringBuilder sb = new System.Text.StringBuilder (10);
    switch (controllerType) {
    case ControllerType.NONE:
    case ControllerType.ALL:
    case ControllerType.MOUSE_KEYBOARD:
      sb.Append (controllerType.ToString ());
      break;
    case ControllerType.JOYSTICK:
      Rewired.Joystick joy = GetJoystick ();
      if (joy == null) {
        sb.Append ("Joy?");
      } else {
        sb.Append ("Joy").Append (joy.id);
      }
      break;
    default:
      sb.Append (controllerType).Append ("?");
      break;
    }
    if (rePlayer != null){
      sb.Append (" R").Append (rePlayer.id);
    }
    return sb.ToString ();
  }

  // contoller type ------------------------------------------

  public void SetNone () {
    controllerType = ControllerType.NONE;
    rePlayer = null;
  }

  public bool IsNone () {
    return controllerType == ControllerType.NONE;
  }

  public bool IsAll () {
    return controllerType == ControllerType.ALL;
  }

  public bool IncludesMouse () {
    return controllerType == ControllerType.ALL
      || controllerType == ControllerType.MOUSE_KEYBOARD;
  }

  public bool IncludesJoystick () {
    // A JOYSTICK controller counts only while InputHandler still resolves a joystick for its
    // player.
    return controllerType == ControllerType.ALL
      || (controllerType == ControllerType.JOYSTICK && GetJoystick () != null);
  }

  //------------------------------------------------------------------------

  public int GetNr (bool onlyJoysticks) {
    // With onlyJoysticks, numbering starts after player 0, the mouse/keyboard player, so player id
    // 2 gives 1; without a player the result is -1.
    if (rePlayer == null) {
      return -1;
    }
    if (onlyJoysticks) {
      return rePlayer.id - 1;
    } else {
      return rePlayer.id;
    }
  }

  /// <summary>
  /// Inverse of GetNr: 1 with onlyJoysticks looks up player 2, and negative numbers give none.
  /// </summary>
  public static Controller FromNr (int id, bool onlyJoysticks) {
    if (id < 0) {
      return none;
    }
    if (onlyJoysticks) {
      return new Controller (ReInput.players.GetPlayer (id + 1));
    } else {
      return new Controller (ReInput.players.GetPlayer (id));
    }
  }

  //------------------------------------------------------------------------

  public bool HasRePlayer (Rewired.Player _rePlayer) {
    // Reference comparison of the wrapped player objects.
    return rePlayer == _rePlayer;
  }

  private Rewired.Player GetInputPlayer () {
    if (controllerType != ControllerType.ALL) {
      return rePlayer;
    }

    // The cached player changes only when the last active controller changes. Mouse activity is
    // ignored on platforms without mouse/keyboard, so the previous player is kept.
    Rewired.Controller lastActiveController = ReInput.controllers.GetLastActiveController ();
    if (lastActiveController != allCurController) {
      if (Platform.current.hasMouseKeyboard || lastActiveController.type != Rewired.ControllerType.Mouse) {
        allCurController = lastActiveController;
        allCurRePlayer = InputHandler.GetRePlayerWithReController (lastActiveController);
      }
    }

    return allCurRePlayer;
  }

  public Vector2 GetStick () {
    // Input is suppressed globally before the player is consulted; a controller without a player,
    // such as none, always reads zero.
    if (GameStates.IgnoreInput ()) return Vector2.zero;
    if (rePlayer == null) return Vector2.zero;

    Rewired.Player player = GetInputPlayer ();
    if (player == null) return Vector2.zero;
    Vector2 stick = new Vector2 (player.GetAxis (InputAction.HOR_AXIS),
                                 player.GetAxis (InputAction.VERT_AXIS));
    return stick;
  }

  public bool GetButton (int inputAction) {
    if (GameStates.IgnoreInput ()) return false;
    if (rePlayer == null) return false;

    Rewired.Player player = GetInputPlayer ();
    // inputAction is a Rewired action id; a null resolved player reads as not pressed.
    bool b =  player != null && player.GetButton (inputAction);
    return b;
  }

  public bool GetButtonDown (int inputAction) {
    if (GameStates.IgnoreInput ()) return false;
    if (rePlayer == null) return false;

    Rewired.Player player = GetInputPlayer ();
    bool b = player != null && player.GetButtonDown (inputAction);
    return b;
  }

  public bool GetMouse () {
    if (!Platform.current.hasMouseKeyboard) return false;
    if (GameStates.IgnoreInput ()) return false;
    if (!IncludesMouse ()) return false;
    // Reads Unity's left mouse button directly rather than through Rewired, and only for ALL or
    // MOUSE_KEYBOARD controllers.
    return Input.GetMouseButton (0);
  }

  public bool GetMouseDown () {
    if (!Platform.current.hasMouseKeyboard) return false;
    if (GameStates.IgnoreInput ()) return false;
    if (!IncludesMouse ()) return false;
    return Input.GetMouseButtonDown (0);
  }

  //------------------------------------------------------------------------

  public void Rumble (float fCoarse, float fFine) {
    // Does nothing when the player has no joystick or the joystick cannot vibrate.
    Rewired.Joystick joy = InputHandler.GetJoystick (rePlayer);
    if (joy != null && joy.supportsVibration) {
      joy.SetVibration (fCoarse, fFine);
    }
  }

  public bool IsDualshock () {
    Rewired.Joystick j = GetJoystick ();
    // Case-insensitive match on the joystick's name.
    return j != null && j.name.ToLower ().Contains ("dualshock");
  }

  private Rewired.Joystick GetJoystick () {
    Rewired.Joystick j = InputHandler.GetJoystick (rePlayer);
    return j;
  }

  public Rewired.ControllerMap GetMap () {
    Rewired.ControllerMap cm = null;
    switch (controllerType) {
    case ControllerType.JOYSTICK:
      Rewired.Joystick j = GetJoystick ();
      if (j==null) return null;
      // Each loop keeps the last map returned, so when several maps exist the last one wins, and
      // the result is null when there are none.
      foreach (ControllerMap cm1 in rePlayer.controllers.maps.GetMaps (Rewired.ControllerType.Joystick, j.id)) {
        cm = cm1;
      }
      break;
    case ControllerType.MOUSE_KEYBOARD:
      foreach (ControllerMap cm1 in rePlayer.controllers.maps.GetMaps (Rewired.ControllerType.Keyboard, 0)) {
        cm = cm1;
      }
      break;
    case ControllerType.ALL:
      // Uses the controller cached by GetInputPlayer, and looks up mouse activity in the
      // keyboard's maps.
      Rewired.ControllerType reType = allCurController.type;
      if (reType == Rewired.ControllerType.Mouse)
        reType = Rewired.ControllerType.Keyboard;

      foreach (ControllerMap cm1 in allCurRePlayer.controllers.maps.GetMaps (
          reType,allCurController.id)) {
        cm = cm1;
      }
      break;
    default:
      return null;
    }
    return cm;
  }

  public Rewired.ControllerPollingInfo Poll () {
    // Asks Rewired for the first active element across every controller of the type that
    // GetReControllerType chooses.
    Rewired.ControllerPollingInfo info = 
      rePlayer.controllers.polling.PollAllControllersOfTypeForFirstElement (
      GetReControllerType ());
    return info;
  }

  public Rewired.ControllerType GetReControllerType () {
    switch (controllerType) {
    case ControllerType.JOYSTICK:
      return Rewired.ControllerType.Joystick;
    case ControllerType.MOUSE_KEYBOARD:
      return Rewired.ControllerType.Keyboard;
    }
    // ALL and NONE have no single Rewired type, so they log an error and fall back to Keyboard.
    Debug.LogError ("Controller.GetReControllerType: can't do for " + ToString ());
    return Rewired.ControllerType.Keyboard;
  }

  public string GetHardwareName () {
    if (controllerType == ControllerType.ALL) {
      Debug.LogWarning ("Getting hardware name for ControllerType.ALL");
    }
    // For ALL this also hits the error fallback in GetReControllerType, so the result is
    // "Keyboard".
    Rewired.ControllerType reType = GetReControllerType ();
    if (reType == Rewired.ControllerType.Joystick && GetJoystick () != null) {
      return GetJoystick ().hardwareName;
    } else {
      return reType.ToString ();
    }
  }

  public static bool operator==(Controller c1, Controller c2) {
    // Any two ALL controllers are equal, and so are any two NONE controllers; other types must
    // also share a player id.
    if (c1.controllerType != c2.controllerType) {
      return false;
    }
    if (c1.controllerType == ControllerType.ALL 
        || c1.controllerType == ControllerType.NONE) {
      return true;
    }
    return c1.rePlayer.id == c2.rePlayer.id;
  }

  public static bool operator!=(Controller c1, Controller c2) {
    return !(c1 == c2);
  }

  /// <summary>
  /// Uses the == operator after casting obj to Controller.
  /// </summary>
  public override bool Equals(object obj) {
    Controller c = (Controller)obj;
    return this == c;
  }

  public override int GetHashCode() {
    // Controllers without a player hash to 0.
    if (rePlayer == null) {
      return 0;
    } else {
      return rePlayer.GetHashCode ();
    }
  }

}
