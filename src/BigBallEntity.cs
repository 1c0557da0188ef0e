/*
 * Configures a large ball on top of BallEntity. The class sets speed-stretch tuning and a hitstun
 * factor, and builds roughly double-scale visuals with an extra neutral serve glow. It also
 * defines a 70 × 70 hitbox, a softer 1.4 squash on wall bounces, and a dead-ball effect tagged
 * BIG. It overrides no update or ball-state methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class BigBallEntity : BallEntity
{
	public override void SetEntityValues()
	{
		base.SetEntityValues();
		// Under the BouncableEntity SizeToSpeed formula (min + speed × factor, capped), speed 100
		// gives 1 + 1.5 = 2.5, and the cap of 4 is reached at speed 200.
		this.maxSpeedStretch = 4f;
		this.minSpeedStretch = 1f;
		this.speedStretchFactor = 0.015f;
		this.hitstunFactor = (floatf)1.25m;
	}

	public static Vector2i GetFrameSize()
	{
		return new Vector2i(128, 128);
	}

	public override void SetEntityVisuals()
	{
		this.entityLayer = Layer.GAMEPLAY;
		this.ballSprite = "bigBall";
		base.SetVisualSprite("main2D", this.ballSprite, Team.NONE, true, false, BigBallEntity.GetFrameSize(), Vector2i.zero, 0f, false, 1f, Layer.GAMEPLAY);
		// The 128-pixel sprite frame is additionally doubled in scale.
		base.GetVisual("main2D").SetScale(Vector3.one * 2f);
		base.AddBallTrail(21);
		// The trail is switched on immediately rather than toggled later.
		base.SetBallTrailActive(true);
		base.SetVisualSprite("glowVisual", "serveGlowEffect_1", false, false, new Vector2i(200, 200), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		base.GetVisual("glowVisual").SetScale(Vector3.one * 1.28f);
		base.GetVisual("glowVisual").SetAllMaterialsRenderQueue(1999);
		List<int> frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			15
		};
		base.AddSpriteAnim("glow", frames, (floatf)20, true, true);
		base.PlayAnim("off", "glowVisual");
		// A second glow using the neutral texture, at the same scale and render queue as the team
		// glow.
		base.SetVisualSprite("glowNeutralVisual", "serveGlowEffect_0", false, false, new Vector2i(200, 200), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		base.GetVisual("glowNeutralVisual").SetAllMaterialsRenderQueue(1999);
		base.GetVisual("glowNeutralVisual").SetScale(Vector3.one * 1.28f);
		frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			15
		};
		base.AddSpriteAnim("glowNeutral", frames, (floatf)20, true, true);
		base.PlayAnim("off", "glowNeutralVisual");
		base.SetVisualSprite("grindVisual", "ballGrind", false, false, new Vector2i(256, 256), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		base.SetVisualSprite("shockVisual", "spark_circle_sheet", false, false, new Vector2i(317, 317), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		Visual shockVisual = base.GetVisual("shockVisual");
		shockVisual.SetScale(Vector3.one * 1.4f);
		frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			4,
			15
		};
		base.AddSpriteAnim("shock", frames, (floatf)20, true, true);
		base.PlayAnim("off", "shockVisual");
		base.SetVisualSprite("buntVisual", "buntEffect", false, false, new Vector2i(128, 128), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		Visual buntVisual = base.GetVisual("buntVisual");
		buntVisual.SetScale(Vector3.one * 1.2f);
		buntVisual.SetAllMaterialsRenderQueue(1900);
		frames = new List<int>
		{
			0,
			1,
			2,
			3,
			4
		};
		base.AddSpriteAnim("bunt", frames, (floatf)30, true, true);
		base.PlayAnim("off", "buntVisual");
		base.SetVisualModel("candyBallVisual", ModelValues.GameModel("candyBall", new string[]
		{
			"candyBallMat"
		}, 1f, 0, string.Empty), true, true);
		base.GetVisual("candyBallVisual").flipMode = FlipMode.NOT_AUTO;
		base.SetVisualSprite("bubbleVisual", "bubble", false, false, new Vector2i(256, 256), default(Vector2i), 0f, true, 0f, Layer.GAMEPLAY);
		this.SetScale(0.7f, "bubbleVisual");
		base.GetVisual("bubbleVisual").flipMode = FlipMode.NOT_AUTO;
		base.GetVisual("bubbleVisual").SetAllMaterialsRenderQueue(1998);
		base.SetVisualModel("cuffVisual", ModelValues.GameModel("cuff", new string[]
		{
			"cuffMat"
		}, 1f, 0, string.Empty), false, true);
		base.GetVisual("cuffVisual").flipMode = FlipMode.NOT_AUTO;
		// Twice the beach ball's cuff scale. Through the BouncableEntity override, candyBallVisual
		// is set to 1.68 as well.
		this.SetScale(1.68f, "cuffVisual");
		base.PlayAnim("off", "cuffVisual");
		base.SetVisualModel("main", ModelValues.GameModel("ball", new string[]
		{
			"ballMat"
		}, 1f, 0, string.Empty), false, true);
		// Also scales candyBallVisual to 2. standardScale 2 then becomes the z component of every
		// later Vector2 scale.
		this.SetScale(2f, "main");
		this.standardScale = 2f;
		base.GetVisual("main").flipMode = FlipMode.NOT_AUTO;
	}

	public override void SetEntityBoxes()
	{
		// 70 × 70 hitbox in FPIXEL_SIZE units.
		this.hitbox = base.AddBox(new Box(base.GetPosition(), Vector2f.zero, new Vector2f(70, 70) * World.FPIXEL_SIZE, BoxType.HITBOX, true));
	}

	public override void WallBounceScale(Side side)
	{
		// Called from BouncableEntity.WallBounce through virtual dispatch. Side walls stretch the
		// ball vertically and ceiling or floor hits stretch it horizontally, by 1.4.
		if (side == Side.RIGHT || side == Side.LEFT)
		{
			this.SetScale(new Vector2(1f, 1.4f), "main");
		}
		else
		{
			this.SetScale(new Vector2(1.4f, 1f), "main");
		}
	}

	public override void CreateDeadBallEffect()
	{
		// Same signed-speed rule as other balls: x ≤ 0 makes the speed negative.
		int sign = (this.ballData.flyDirection.x <= (floatf)0) ? -1 : 1;
		floatf speed = (this.ballData.flyDirection * this.ballData.flySpeed).magnitude;
		this.effectHandler.CreateDeadBallEffect(base.GetPosition(), speed * (floatf)sign, BallType.BIG);
	}
}
