/*
 * A target that only the red team can hit, drawn behind gameplay. A hit inside its radius plays
 * effects and the spin animation. When that animation ends, the target turns inactive and moves
 * off screen until Reset brings it back.
 */
using UnityEngine;

public class TargetEntity : AnimatableEntity 
{
	[System.NonSerialized] floatf radius;
	public bool outtaHere;
	
	public override void SetEntityVisuals()
	{
		// visual main
		ModelValues mainModelValues = ModelValues.GameModel("target", new string[] {"strikersGoalRedMat"}, 1.5f, 0, string.Empty);
		SetVisualModel("main", mainModelValues, false, false);
	}

	public override void Init (object data)
	{
		entityLayer = Layer.BEHIND_GAMEPLAY;
		entityName = "Target";
		base.Init(data);

		PlayAnim("normal", "main");
		// The hit radius is 65 times World.FPIXEL_SIZE, and CheckHit compares the distance to the
		// hit position against it.
		radius = 65 * World.FPIXEL_SIZE;
	}

	public void Reset()
	{
		PlayAnim("normal", "main");
		outtaHere = false;
		entityData.active = true;
	}

	public override void UpdateEntity ()
	{
		UpdateAnimatableEntity ();
		UpdateUnityTransform();
	}

	public override void AnimationIsAtEnd ()
	{
		// Only a target that was hit leaves the field, so reaching the end of the normal animation
		// changes nothing.
		if (outtaHere)
        {
			entityData.active = false;
            SetPosition(World.OFF_SCREEN_POSITION);
			UpdateUnityTransform();
        }
	}

	public override void SetEntityAnimations ()
	{
		AddClipsToAnimInfo();
        SetAnimInfo("spin", .1f, false, string.Empty, 0, false);
	}

	public bool CheckHit(Vector2f pos, Team team)
    {
		// Hits on an inactive target, a target already spinning, or from a team other than red are
		// ignored, so each target counts at most one hit until Reset.
		if (!entityData.active || outtaHere || team!=Team.RED) return false;
        if ((pos-GetPosition()).magnitude < radius)
        {
			EffectHandler.instance.CreateHitBallEffect(GetPosition());
			GameCamera.instance.StartShake(.05f, .11f);
			AudioHandler.PlaySfx(Sfx.HIT_WEAK);
			
			outtaHere = true;
			PlayAnim("spin", "main");
			return true;
		}
		return false;
    }

	private void OnDrawGizmos() 
	{
		if (!world.drawDebug) return; 
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere((Vector3)GetPosition(), (float)radius);
	}
}
