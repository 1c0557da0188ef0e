using UnityEngine;

/// <summary>
/// The camera that frames a character's pose for the menus' previews: its field of view, whether
/// the picture is mirrored, and the camera move it plays when a character is picked.
/// </summary>
public class CharacterPoseCamera : MonoBehaviour
{
	public Camera cam;
	public Animation anim;
	public float FOV = 45f;
	public bool flipHorizontal;

	public void PlayAnim()
	{
		if (anim != null) {
			anim.Play();
		}
	}
}
