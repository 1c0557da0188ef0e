/*
 * Builds and manages an entity's named visuals. Init creates the table and lists, then calls
 * SetEntityVisuals, where subclasses add 3D models through SetVisualModel or textured quads
 * through SetVisualSprite. Each visual is stored by name and found again through GetVisual for
 * offsets, scale, rotation, UVs and flipping. Model setup swaps in loaded materials, adds outline
 * and team outline copies, and records skin renderers so shadow colors can follow the eclipse
 * events subscribed in Init. OnDestroy unsubscribes and destroys trail objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class VisualEntity : Entity
{
	/// <summary>
	/// Maps names such as "main" or "main2D" to their Visual. Names must be unique, because
	/// Dictionary.Add throws on a repeated key.
	/// </summary>
	protected Dictionary<string, Visual> visualTable;
	/// <summary>
	/// Team or color outline copies made by SetVisualModel, shown, hidden and recolored by the
	/// SetColorOutlines methods.
	/// </summary>
	protected List<Renderer> colorOutlines;
	/// <summary>
	/// Every renderer of every model visual; the shadow color methods recolor all of their
	/// materials.
	/// </summary>
	public List<Renderer> skinRenderers;
	/// <summary>
	/// Passed to Visual.RotateToHeading for ROTATE visuals in FlipGraphic.
	/// </summary>
	public float tiltVisualsForward = 0;

	/// <summary>
	/// Set from the model offset whenever SetVisualModel finds a main renderer, so
	/// ResetMainVisualOffset can restore it.
	/// </summary>
	public Vector3 mainVisualOffset;

	public Layer entityLayer;

	/// <summary>
	/// The table and lists must exist before SetEntityVisuals runs, because the subclass setup
	/// fills them.
	/// </summary>
	public override void Init (object data)
	{
		base.Init (data);
		visualTable = new Dictionary<string, Visual>();
		colorOutlines = new List<Renderer>();
		skinRenderers = new List<Renderer> ();
		SetEntityVisuals();
		// OnDestroy removes this listener again.
		BG.instance.eclipseEvents.AddListener(SetEclipseShadowColor);
	}

	public override void UpdateUnityTransform()
	{
		base.UpdateUnityTransform();
		// Runs after the base transform update, so overrides can place extra visuals relative to
		// the new transform.
		UpdateSecondaryVisuals();
 	}

	protected virtual void UpdateSecondaryVisuals()
	{
		return;
	}

	/// <summary>
	/// Makes a quad child on layer 8 that casts shadows but receives none, and registers it as a
	/// SPRITE visual that flips by mirroring.
	/// </summary>
	public virtual GameObject CreateVisualSprite(string visualName)
    {
    	GameObject vis = GameObject.CreatePrimitive(PrimitiveType.Quad);
		vis.name = visualName;
		
		vis.transform.parent = tf;
		// Object.Destroy takes effect only after the current frame, so the collider is disabled
		// first to stop it colliding until then.
		vis.GetComponent<MeshCollider>().enabled = false;

		vis.layer = 8;
		Object.Destroy(vis.GetComponent<MeshCollider>());

		MeshRenderer renderer = vis.GetComponent<MeshRenderer>();
		renderer.shadowCastingMode = ShadowCastingMode.On;
		renderer.receiveShadows = false;

		Mesh mesh = vis.GetComponent<MeshFilter>().mesh;

		Visual visual = new Visual(vis, renderer, new Renderer[] { renderer }, mesh, VisualForm.SPRITE, FlipMode.MIRROR);
		visualTable.Add(visualName, visual);
		return vis;
    }

	/// <summary>
	/// Picks the eclipse or normal render settings by the flag. If the chosen setting is disabled,
	/// materials keep whatever shadow color they have.
	/// </summary>
	public virtual void SetEclipseShadowColor(bool pEclipseActive)
	{
		if (pEclipseActive && BG.instance.renderSettingsEclipse.characterShadowColor.enabled)
		{
			foreach (Renderer renderer in skinRenderers)
			{
				foreach (Material material in renderer.materials)
				{
					material.SetColor("_ShadowColor", BG.instance.renderSettingsEclipse.characterShadowColor.color);
				}
			}
		}
		else if (!pEclipseActive && BG.instance.renderSettingsNormal.characterShadowColor.enabled)
		{
			foreach (Renderer renderer in skinRenderers)
			{
				foreach (Material material in renderer.materials)
				{
					material.SetColor("_ShadowColor", BG.instance.renderSettingsNormal.characterShadowColor.color);
				}
			}
		}
	}
	/// <summary>
	/// Turning on uses the gray average of the normal shadow color: (0.3, 0.6, 0.9) becomes 0.6 in
	/// all three channels, and alpha is untouched. Turning off hands back to
	/// SetEclipseShadowColor(false).
	/// </summary>
	public virtual void SetKOCamShadowColor(bool on)
	{
		if (!on)
		{
			SetEclipseShadowColor(false);
			return;
		}
		Color koColor = BG.instance.renderSettingsNormal.characterShadowColor.color;
		float grayScale = (koColor.r + koColor.g + koColor.b) / 3;
		koColor.r = koColor.b = koColor.g = grayScale;
		foreach (Renderer renderer in skinRenderers)
		{
			foreach (Material material in renderer.materials)
			{
				material.SetColor("_ShadowColor", koColor);
			}
		}
	}

	/// <summary>
	/// Instantiates the model under this entity's transform and sorts each child renderer by name
	/// into effect, outline, prop or main. If several renderers count as main, the last one becomes
	/// mainRenderer.
	/// </summary>
	public void SetVisualModel(string visualName, ModelValues modelValues, bool copyOutlineFromMesh = true, bool colorOutlined=true)
	{
		GameObject asset = modelValues.LoadModel();
		// The offset points down. With an offset of 10 the visual sits at (0, -10 * FPIXEL_SIZE).
		Vector2f offset = Vector2f.down * modelValues.offset * World.FPIXEL_SIZE;

        GameObject meshObject = Object.Instantiate (asset);
		meshObject.name = visualName;
		meshObject.transform.parent = tf;
		
		// Only the exact instruction "noShadow" keeps outline copies off the shadow-casting
		// outline layer.
		bool shadowless = modelValues.instruction == "noShadow";

		Renderer[] renderers = meshObject.GetComponentsInChildren <Renderer> ();

		if (renderers.Length > 0)
		{
			Renderer mainRenderer = null;
			Renderer rendererOutline = null;

			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer r = renderers[i];

				VisualRendererType type;
				if (r.name.Contains("Effect")) type = VisualRendererType.EFFECT;
				else if (r.name.Contains("Outline")) type = VisualRendererType.OUTLINE;
				else if (r.name.Contains("Prop")) type = VisualRendererType.PROP;
				else // main renderer
				{
					type = VisualRendererType.MAIN;
					mainRenderer = r;
					mainRenderer.gameObject.name += "_MainRenderer"; // backwards compatibility
					mainVisualOffset = (Vector2)offset;
				}

				// Renderer.materials hands back an array, so the slots are replaced in that array
				// and then assigned back to the renderer.
				Material[] materials = r.materials;
				// hard coded multiball look, as it overwrites the materials with BallMat, messing things up
				bool multiball = entityType==EntityType.BALL ? r.name.Contains("multiball") : false;
				for (int j = 0; j < r.materials.Length; j++)
				{
					// A multiball renderer takes material index 1 for every slot instead of the
					// slot's own index.
					int index = multiball ? 1 : j; // multiball uses its own material
					Material mat = modelValues.LoadMaterial(index, type==VisualRendererType.EFFECT);
					materials[j] = mat;
				}
				r.materials = materials;

				Color outlineColor = Color.black;
				// This reads the newly loaded material, so the outline color comes from its
				// _OutlineColor, or black if it has none.
				if (r.material.HasProperty("_OutlineColor"))
				{
					outlineColor = r.material.GetColor("_OutlineColor");
				}

				skinRenderers.Add(r);

				// Corpses keep the loaded shadow color. Other entities take the normal setting's
				// color only when that setting is enabled.
				if (entityType != EntityType.CORPSE && BG.instance.renderSettingsNormal.characterShadowColor.enabled)
				{
					for (int j = 0; j < r.materials.Length; j++)
					{
						r.materials[j].SetColor("_ShadowColor", BG.instance.renderSettingsNormal.characterShadowColor.color);
					}
				}
				if (!multiball)
				{
					for (int j = 0; j < r.materials.Length; j++)
					{
						r.materials[j].SetFloat("_RimRampScale", 0);
						r.materials[j].SetFloat("_RimRampSmoothness", 1);
					}
				}

				r.gameObject.layer = 8; // 8 = "entity" layer

				// Outlines are made for non-effect renderers when copyOutlineFromMesh is set. A
				// renderer named "Outline" is reused as the outline whatever the flag says.
				if (copyOutlineFromMesh || type == VisualRendererType.OUTLINE)
				{
					if (type != VisualRendererType.EFFECT)
					{
						rendererOutline = r;
						if (type != VisualRendererType.OUTLINE)
						{
							// Renderers that are not outlines are duplicated, so the mesh keeps
							// its own materials and only the copy gets outline materials.
							rendererOutline = Object.Instantiate(r.gameObject).GetComponent<Renderer>();
						}
						Material[] outlineMaterials = rendererOutline.materials;
						for (int j = 0; j < rendererOutline.materials.Length; j++)
						{
							// Under "outline_white_on_mesh2", only the renderer at index 1 gets
							// the white outline material; all others get the normal one.
							string matName = modelValues.instruction == "outline_white_on_mesh2" && i == 1 ? "Materials/Characters/outlineWhiteMat" : "Materials/Characters/outlineMat";
							outlineMaterials[j] = Object.Instantiate(Resources.Load<Material>(matName)) as Material;
							outlineMaterials[j].SetColor("_Color", outlineColor);
							// Queue 3001 sits just after Unity's Transparent queue at 3000.
							outlineMaterials[j].renderQueue = 3001;
						}
						rendererOutline.materials = outlineMaterials;
						if (type != VisualRendererType.OUTLINE)
						{
							rendererOutline.gameObject.name = r.gameObject.name + "Outline";
						}

						rendererOutline.transform.parent = r.transform.parent;

						// Corpses and noShadow models keep their outline on layer 8. Outlines of
						// all other entities cast shadows on layer 13.
						if (entityType != EntityType.CORPSE && !shadowless)
						{
							rendererOutline.shadowCastingMode = ShadowCastingMode.On;
							rendererOutline.gameObject.layer = 13; // 13 = "outline" layer
						}
						else
						{
							rendererOutline.gameObject.layer = 8;
						}

						// A further copy of the outline gets a team or color outline material
						// tinted with the team color. The cast means this path needs the entity to
						// be a HitableEntity.
						if (colorOutlined) 
						{
							Renderer outRenf = Object.Instantiate(rendererOutline.gameObject).GetComponent<Renderer>();
							Material[] renFeetMats = outRenf.materials;
							for (int j = 0; j < outRenf.materials.Length; j++)
							{
								string outlineFile;

								if (entityType == EntityType.BALL) 
								{
									outlineFile = "Materials/Ball/ballTeamOutlineMat";
								}
								else
								{
									if (Rules.IsTeamOutlineEnabled(GameSettings.current.gameMode))
									{
										outlineFile = "Materials/Characters/teamOutlineMat";
									} else {
										outlineFile = "Materials/Characters/colorOutlineMat";
									}
								}
								
								renFeetMats[j] = Object.Instantiate(Resources.Load<Material>(outlineFile)) as Material;
								renFeetMats[j].renderQueue = 3001;
								renFeetMats[j].shader.maximumLOD = 200; 
								renFeetMats[j].color = Assets.GetTeamColor(((HitableEntity)this).GetTeam(), true);
							}

							outRenf.materials = renFeetMats;
							outRenf.gameObject.name = r.gameObject.name + "TeamOutline";
							outRenf.transform.parent = r.transform.parent;
							outRenf.gameObject.layer = 8; // colorOutline = off, for the color outline
							outRenf.shadowCastingMode = ShadowCastingMode.On;
							
							// Shown only in team modes or for balls. SetColorOutlines can change
							// this later, except when team outlines are enabled.
							outRenf.gameObject.SetActive(Rules.IsTeamMode(GameSettings.current.gameMode) || entityType == EntityType.BALL);
							colorOutlines.Add(outRenf);
						}
					}
				}
			}
			// A MeshRenderer gives its mesh through the MeshFilter, and a SkinnedMeshRenderer
			// through sharedMesh. With no main renderer, an error is logged and the mesh stays
			// null.
			Mesh mesh = null;

			if (mainRenderer as MeshRenderer)
			{
				MeshFilter filter = mainRenderer.GetComponent<MeshFilter>();
				if (filter == null)
					Debug.LogError("Couldn't find MeshFilter");	
				else mesh = filter.mesh;
			}
			else if (mainRenderer as SkinnedMeshRenderer)
			{
				mesh = (mainRenderer as SkinnedMeshRenderer).sharedMesh;
			}
			else
			{
				Debug.LogError("Unknown renderer type");
			}

			// The visual keeps every renderer of the model and flips by rotation.
			Visual visual = new Visual(meshObject, mainRenderer, renderers, mesh, VisualForm.MODEL, FlipMode.ROTATE);
			visual.anim = meshObject.GetComponent<Animation>();
			visualTable.Add(visualName, visual);

			visual.rendererOutline = rendererOutline;
		}
		else Debug.LogError("No renderers found in " + visualName + " (" + asset.name+")");

		Vector3 offset0 = new Vector3((float)offset.x, (float)offset.y, 0);
		SetVisualOffset(offset0, visualName);

		// A scale of 0 keeps the asset's own scale.
		if (modelValues.scale != 0) SetScale(modelValues.scale, visualName); 
	}

	/// <summary>
	/// Looks up the sprite by name. If it is missing, logs and returns null without touching any
	/// visual.
	/// </summary>
	public Texture2D SetVisualSprite(string visualName, string spriteName, bool withShadow, bool withOutline, Vector2i frameSizePixels=new Vector2i(), Vector2i offsetPixels=new Vector2i(), float ZPosOffset=0, bool shadowMovesY=true, float shadowZOffset=0, Layer pLayer = Layer.GAMEPLAY)
	{
		Texture2D t = Assets.GetGameSpriteTex(spriteName);
		if (t == null)
		{
			Debug.LogError("game bundle sprite "+spriteName+" not found");
			return null;
		}
		SetVisualSprite(visualName, t, withShadow, withOutline, frameSizePixels, offsetPixels, ZPosOffset, shadowMovesY, shadowZOffset, pLayer);
		return t;
	}	

	public Texture2D SetVisualSprite(string visualName, string spriteName, Team teamColor, bool withShadow, bool withOutline, Vector2i frameSizePixels=new Vector2i(), Vector2i offsetPixels=new Vector2i(), float ZPosOffset=0, bool shadowMovesY=true, float shadowZOffset=0, Layer pLayer = Layer.GAMEPLAY)
	{
		// This team-colored overload passes the texture on as it is, and the private overload
		// below logs if it is null.
		Texture2D t = Assets.GetGameSpriteTex(spriteName, teamColor);
		SetVisualSprite(visualName, t, withShadow, withOutline, frameSizePixels, offsetPixels, ZPosOffset, shadowMovesY, shadowZOffset, pLayer);
		return t;
	}	

	private void SetVisualSprite(string visualName, Texture2D sprite, bool withShadow, bool withOutline, Vector2i frameSizePixels = new Vector2i(), Vector2i offsetPixels = new Vector2i(), float ZPosOffset = 0, bool shadowMovesY = true, float shadowZOffset = 0, Layer pLayer = Layer.GAMEPLAY)
	{
		if (sprite == null) // make sure you load a sprite before calling this 
		{
			Debug.LogError("SetVisualSprite: empty sprite");
			return;
		}

		GameObject o;
		Visual visual;
		// An existing visual is reused, so calling again with the same name swaps its texture
		// instead of adding another quad.
		if (!visualTable.TryGetValue (visualName, out visual))
        {
			o = CreateVisualSprite(visualName);
			visual = GetVisual(visualName);
        }
		else
		{
			o = visual.gameObject;
		}

		MeshRenderer renderer = o.GetComponent<MeshRenderer>();
		Assets.SetMaterial(renderer, "Old/Sprites/spriteMat");

		// GAMEPLAY keeps the material's default queue. Front layers go to 3002 or 3003, above the
		// outlines at 3001, and back layers to 1998 or 1997, just below Unity's Geometry queue at
		// 2000.
		switch ((Layer)pLayer)
		{
			case Layer.INFRONT_GAMEPLAY2:
				renderer.material.renderQueue = 3003;
				break;
			case Layer.INFRONT_GAMEPLAY:
				renderer.material.renderQueue = 3002;
				break;
			case Layer.GAMEPLAY:
				break;
			case Layer.BEHIND_GAMEPLAY:
				renderer.material.renderQueue = 1998;
				break;
			case Layer.BEHIND_GAMEPLAY2:
				renderer.material.renderQueue = 1997;
				break;
		}
		
		Vector2i size = new Vector2i(sprite.width, sprite.height);
		
		renderer.material.mainTexture = sprite;
		// Pixel offsets are scaled by PIXEL_SIZE, while ZPosOffset is used unscaled.
		Vector3 offset = new Vector3((float)offsetPixels.x * World.PIXEL_SIZE, (float)offsetPixels.y * World.PIXEL_SIZE, ZPosOffset);
		// A zero frame size treats the whole texture as one frame.
		if (frameSizePixels == Vector2i.zero) frameSizePixels = size;

		SetVisualSpriteSize(size, frameSizePixels, visualName);
		SetVisualOffset(offset, visualName);

		if (withOutline) visual.AddOutline();
	}

	public void SetVisualSpriteSize(Vector2i graphicSizePixels, Vector2i frameSizePixels, string visualName)
	{
		Visual visual = GetVisual(visualName);
		visual.SetSpriteSize((Vector2)graphicSizePixels * World.PIXEL_SIZE, (Vector2)frameSizePixels * World.PIXEL_SIZE);
		SetUVCoords(graphicSizePixels, frameSizePixels, visualName);
		SetUVOffset(Vector2.zero, visualName);
	}

	public void SetVisualOffset(Vector3 offset, string visualName = "main")
    {
        Visual visual = GetVisual(visualName);
		visual.SetVisualOffset(offset);
    }

	public void SetUVCoords(Vector2i graphicSize, Vector2i frameSize, string visualName)
    {
		Visual visual = GetVisual(visualName);
		// For a 256x64 sheet with 64x64 frames, the factor is (0.25, 1), so the quad shows one
		// frame's width of the sheet.
		Vector2 uvFactor = new Vector2((float)frameSize.x / (float)graphicSize.x, (float)frameSize.y / (float)graphicSize.y);
        visual.SetUVCoords(new Vector2(0, 0), new Vector2(uvFactor.x, uvFactor.y), new Vector2(uvFactor.x, 0), new Vector2(0, uvFactor.y));
		for (int i = 0; i < visual.uvCoords.Length; i++)
        {
			visual.mesh.uv[i] = visual.uvCoords[i];
        }
    }

	public void SetUVOffset(Vector2 offset, string visualName = "main")
    {
		Visual visual = GetVisual(visualName);
		visual.SetUVOffset(offset);
    }

	/// <summary>
	/// Replaces the whole local rotation with a Z-only rotation, whereas SetLocalRotation keeps X
	/// and Y.
	/// </summary>
	public virtual void SetRotation(float angle, string visualname="main")
    {
        GetVisual(visualname).tf.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
	}

	public virtual void SetParentRotation(float angle, string visualname = "main")
    {
        // Rotates the visual's parent around Z and keeps the parent's X and Y angles.
        Vector3 eulerOld = GetVisual(visualname).tf.parent.localRotation.eulerAngles;
        GetVisual(visualname).tf.parent.localRotation = Quaternion.Euler(new Vector3(eulerOld.x, eulerOld.y, angle));
    }

	public virtual void SetParentRotation(Vector2f direction, string visualname = "main")
	{
		// Converts the direction to an angle and reuses the float overload.
		float angle = (float)Math.DirectionToAngle(direction);
		SetParentRotation(angle, visualname);
	}

	public void SetLookAt(Vector3 pos, string visualname = "main")
    {
        GetVisual(visualname).tf.parent.LookAt(pos);
    }

	public void SetLocalRotation(float angle, string visualname = "main")
    {
        Vector3 eulerOld = GetVisual(visualname).tf.localRotation.eulerAngles;
        GetVisual(visualname).tf.localRotation = Quaternion.Euler(new Vector3(eulerOld.x, eulerOld.y, angle));
    }

	public void SetLocalLookAt(Vector3 pos, string visualname = "main")
    {
        GetVisual(visualname).tf.LookAt(pos);
    }

	public virtual void SetScale(float scale, string visualName = "main")
    {
        GetVisual(visualName).SetScale(scale * Vector3.one);
    }

	public virtual void SetScale(Vector3 scale, string visualName = "main")
    {
        GetVisual(visualName).SetScale(scale);
    }

	/// <summary>
	/// Each visual flips with its own flip mode.
	/// </summary>
	public void FlipGraphics(Side heading)
    {
		foreach (KeyValuePair<string, Visual> e in visualTable)
		{
			FlipGraphic(heading, e.Value.flipMode, e.Key);
		}
    }

	/// <summary>
	/// MIRROR visuals mirror, and for balls the trail UVs are realigned. ROTATE visuals turn and
	/// tilt by tiltVisualsForward. LOOK_AT visuals face the main camera. Any other mode changes
	/// nothing.
	/// </summary>
	public void FlipGraphic(Side heading, FlipMode flipMode, string visualName = "main")
	{
		Visual visual = GetVisual(visualName);
		if (flipMode == FlipMode.MIRROR)
		{
			visual.MirrorToHeading(heading);
			if (entityType == EntityType.BALL)
			{
				AlignTrailGraphic(heading);
			}
		}
		else if (flipMode == FlipMode.ROTATE)
		{
			visual.RotateToHeading(heading, tiltVisualsForward);
		}
		else if (flipMode == FlipMode.LOOK_AT)
		{
			visual.LookAt(Camera.main.transform.position);
		}
	}

	public virtual void AlignTrailGraphic(Side heading)
	{
		// Needs a "main2D" visual, and updates only its current trail mesh while the trail is
		// active.
		Visual visual0 = GetVisual("main2D");
		if (visual0.hasTrail && visual0.trailActive)
		{
			visual0.UpdateUv(visual0.meshFilterTrail[visual0.trailIndex].mesh, heading);
		}
	}

	public virtual Color GetTrailColor()
	{
		return Color.white;
	}

	public void AddBallTrail(int maxTrail = 6)
	{
		GetVisual("main2D").AddBallTrail(maxTrail);
	}

	public void SetBallTrailActive(bool active)
	{
		GetVisual("main2D").SetBallTrailActive(active);
	}

	/// <summary>
	/// While team outlines are enabled, the visibility set when the outlines were made stays fixed.
	/// </summary>
	public void SetColorOutlines(bool active)
	{
		if (Rules.IsTeamOutlineEnabled (GameSettings.current.gameMode))
			return;

		foreach (Renderer r in colorOutlines)
			r.gameObject.SetActive(active);
    }

	public void SetColorOutlinesColor(Team team)
	{
		SetColorOutlinesColor(Assets.GetTeamColor(team, true));
	}

	/// <summary>
	/// Only active outlines are recolored, so hidden ones keep their old color until shown and
	/// recolored.
	/// </summary>
	public void SetColorOutlinesColor(Color color)
	{
		foreach (Renderer r in colorOutlines)
		{
			if (r.gameObject.activeSelf)
			{
				foreach (Material m in r.materials)
				{
					m.color = color;
				}
			}
		}
	}

	/// <summary>
	/// Destroys the materials of each visual's renderers, outline renderer and shadow renderer.
	/// </summary>
	public void DestroyMaterials() // free up ram when switching arenas/characters
	{
		foreach (Visual visual0 in visualTable.Values)
		{
			for (int i = 0; i < visual0.renderers.Length; i++)
				DestroyMaterials(visual0.renderers[i]);

			DestroyMaterials(visual0.rendererOutline);
			DestroyMaterials(visual0.rendererShadow);
		}
	}

	void DestroyMaterials(Renderer r)
	{
		// Visuals without an outline or shadow renderer pass null here.
		if (r == null) return;
		Material[] mats = r.materials;
		for (int i = 0; i < mats.Length; i++)
		{
			if (mats[i] != null)
				Object.Destroy(mats[i]);
		}
	}

	/// <summary>
	/// On a miss, prints the requested name and the names that do exist, then returns null, which
	/// the many callers here use without checking.
	/// </summary>
	public Visual GetVisual(string visualName="main")
	{
		Visual vis;
		if (visualTable.TryGetValue(visualName, out vis))
		{
			return vis;
		}
		MonoBehaviour.print(visualName + " visual not found, these are in:");
		string visualsString = string.Empty;
		foreach (string var in visualTable.Keys)
		{
			visualsString += var + " ";
		}
		print(visualsString);
		return null;
	}

	void OnDestroy()
	{
		// A null table means Init never ran, so there is no listener or trail to clean up.
		if (visualTable == null) return;
		// The background may already be gone when this entity is destroyed.
		if (BG.instance != null)
			BG.instance.eclipseEvents.RemoveListener(SetEclipseShadowColor);
		foreach (Visual visual in visualTable.Values)
		{
			if (visual != null)
			{
				if (visual.hasTrail)
				{
					// Trail objects are destroyed here one by one.
					for (int i = 0; i < visual.objectsTrail.Length; i++)
					{
						GameObject trailObject = visual.objectsTrail[i];
						if (trailObject != null)
							GameObject.Destroy(trailObject);
					}
				}
			}
		}
	}

	public void ResetMainVisualOffset()
	{
		GetVisual("main").SetVisualOffset(mainVisualOffset);
	}

	/// <summary>
	/// Subclasses override this to add their visuals; Init calls it once, after the table and lists
	/// exist.
	/// </summary>
	public virtual void SetEntityVisuals() { }
}
