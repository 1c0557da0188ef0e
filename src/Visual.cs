using UnityEngine;

/// <summary>
/// One drawn part of a VisualEntity, kept in its visual table by name: a sprite quad (animated by
/// moving its UVs over a sheet of frames, mirrored to face a side) or a model (animated by its
/// Animation component, rotated to face a side). It owns the renderers' materials: colours,
/// render queues and swapped materials can be reset to the ones it started with. The main sprite
/// of a ball can leave a trail of copies of itself.
/// </summary>
public class Visual
{
	public GameObject gameObject;
	public Transform tf;
	public VisualForm type;
	public FlipMode flipMode;

	public Renderer mainRenderer;
	public Renderer[] renderers;
	public Renderer rendererOutline;
	public Renderer rendererShadow;
	public Mesh mesh;
	public Animation anim;

	// Sprite sheet, in world units: the whole sheet and one frame of it.
	public Vector2 meshSize;
	public Vector2 frameSize;
	// UVs of the first frame, in the quad's vertex order: bottom left, top right, bottom right,
	// top left.
	public Vector2[] uvCoords = new Vector2[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };

	// Trail
	public bool hasTrail;
	public bool trailActive;
	public GameObject[] objectsTrail;
	public Transform[] transformsTrail;
	public MeshFilter[] meshFilterTrail;
	public int trailIndex;

	private Vector2 uvOffset = Vector2.zero;
	private bool mirrored;
	private Vector3 scale = Vector3.one;

	// Materials as they were before the first swap, per renderer, for ResetMaterials.
	private Material[][] originalMaterials;
	private Color originalOutlineColor = Color.black;
	private bool outlineColored;

	private const string MAIN_COLOR = "_AddColor";
	private const string OUTLINE_COLOR = "_Color";

	public Visual(GameObject _gameObject, Renderer _mainRenderer, Renderer[] _renderers, Mesh _mesh, VisualForm _type, FlipMode _flipMode)
	{
		gameObject = _gameObject;
		tf = _gameObject.transform;
		mainRenderer = _mainRenderer;
		renderers = _renderers ?? new Renderer[0];
		mesh = _mesh;
		type = _type;
		flipMode = _flipMode;
		scale = tf.localScale;
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	#region placement

	public void SetVisualOffset(Vector3 offset)
	{
		tf.localPosition = offset;
	}

	public void SetVisualOffset(Vector2f offset)
	{
		SetVisualOffset((Vector3)offset);
	}

	/// <summary>
	/// A sprite's scale multiplies its frame size; a model's is its own.
	/// </summary>
	public void SetScale(Vector3 _scale)
	{
		scale = _scale;
		ApplyScale();
	}

	private void ApplyScale()
	{
		if (type == VisualForm.SPRITE && frameSize != Vector2.zero)
		{
			tf.localScale = new Vector3(frameSize.x * scale.x, frameSize.y * scale.y, scale.z);
		}
		else
		{
			tf.localScale = scale;
		}
	}

	/// <summary>
	/// Sprites face right at rest; facing left swaps their UVs left for right.
	/// </summary>
	public void MirrorToHeading(Side heading)
	{
		bool mirror = heading == Side.LEFT;
		if (mirror == mirrored)
		{
			return;
		}
		mirrored = mirror;
		ApplyUv();
	}

	/// <summary>
	/// Models turn sideways to the heading, tilted toward the camera by tilt degrees.
	/// </summary>
	public void RotateToHeading(Side heading, float tilt)
	{
		float y = heading == Side.LEFT ? -90f - tilt : 90f + tilt;
		tf.localRotation = Quaternion.Euler(0, y, 0);
	}

	public void LookAt(Vector3 position)
	{
		tf.LookAt(position);
	}

	#endregion

	#region sprite sheet

	/// <summary>
	/// The quad shows one frame of the sheet; the frame's size is its size in the world.
	/// </summary>
	public void SetSpriteSize(Vector2 _meshSize, Vector2 _frameSize)
	{
		meshSize = _meshSize;
		frameSize = _frameSize;
		ApplyScale();
	}

	public void SetUVCoords(Vector2 bottomLeft, Vector2 topRight, Vector2 bottomRight, Vector2 topLeft)
	{
		uvCoords = new Vector2[] { bottomLeft, topRight, bottomRight, topLeft };
		ApplyUv();
	}

	/// <summary>
	/// Moves the frame window over the sheet; SetAnimFrameSprite passes the frame's corner.
	/// </summary>
	public void SetUVOffset(Vector2 offset)
	{
		uvOffset = offset;
		ApplyUv();
	}

	/// <summary>
	/// Gives another mesh (a trail copy) the UVs this sprite shows, mirrored for the heading.
	/// </summary>
	public void UpdateUv(Mesh target, Side heading)
	{
		if (target != null)
		{
			target.uv = GetUv(heading == Side.LEFT);
		}
	}

	private void ApplyUv()
	{
		if (mesh != null)
		{
			mesh.uv = GetUv(mirrored);
		}
	}

	private Vector2[] GetUv(bool mirror)
	{
		Vector2[] uv = new Vector2[uvCoords.Length];
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		for (int i = 0; i < uvCoords.Length; i++)
		{
			uv[i] = uvCoords[i] + uvOffset;
			minX = Mathf.Min(minX, uv[i].x);
			maxX = Mathf.Max(maxX, uv[i].x);
		}
		if (mirror)
		{
			for (int i = 0; i < uv.Length; i++)
			{
				uv[i].x = minX + maxX - uv[i].x;
			}
		}
		return uv;
	}

	#endregion

	#region animation

	/// <summary>
	/// The model's clip of that name, or null for sprites and unknown names.
	/// </summary>
	public AnimationClip GetClip(string clipName)
	{
		if (anim == null || string.IsNullOrEmpty(clipName))
		{
			return null;
		}
		return anim.GetClip(clipName);
	}

	#endregion

	#region materials

	public Material GetMainMaterial(int index = 0)
	{
		Material[] materials = mainRenderer.materials;
		return index < materials.Length ? materials[index] : null;
	}

	public int mainRendererMatAmount
	{
		get { return mainRenderer != null ? mainRenderer.sharedMaterials.Length : 0; }
	}

	public void SetMainMaterials(Material[] materials)
	{
		KeepOriginalMaterials();
		mainRenderer.materials = materials;
	}

	/// <summary>
	/// The main renderer takes mainMaterials; every other renderer (outlines aside) takes
	/// otherMaterial in each of its slots.
	/// </summary>
	public void SetAllMaterials(Material[] mainMaterials, Material otherMaterial)
	{
		KeepOriginalMaterials();
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer r = renderers[i];
			if (r == null || r == rendererOutline)
			{
				continue;
			}
			if (r == mainRenderer)
			{
				r.materials = mainMaterials;
			}
			else
			{
				Material[] materials = new Material[r.sharedMaterials.Length];
				for (int j = 0; j < materials.Length; j++)
				{
					materials[j] = otherMaterial;
				}
				r.materials = materials;
			}
		}
		if (mainRenderer != null && System.Array.IndexOf(renderers, mainRenderer) < 0)
		{
			mainRenderer.materials = mainMaterials;
		}
	}

	/// <summary>
	/// Puts back the materials from before the first SetMainMaterials or SetAllMaterials, and
	/// clears the main colour.
	/// </summary>
	public void ResetMaterials()
	{
		if (originalMaterials != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i] != null && originalMaterials[i] != null)
				{
					renderers[i].materials = originalMaterials[i];
				}
			}
			if (mainRenderer != null && System.Array.IndexOf(renderers, mainRenderer) < 0 && originalMaterials[renderers.Length] != null)
			{
				mainRenderer.materials = originalMaterials[renderers.Length];
			}
			originalMaterials = null;
		}
		SetMainColor(Color.black);
	}

	private void KeepOriginalMaterials()
	{
		if (originalMaterials != null)
		{
			return;
		}
		// One slot per renderer, and a last one for a main renderer outside the list.
		originalMaterials = new Material[renderers.Length + 1][];
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
			{
				originalMaterials[i] = renderers[i].materials;
			}
		}
		if (mainRenderer != null)
		{
			originalMaterials[renderers.Length] = mainRenderer.materials;
		}
	}

	public void SetAllMaterialsRenderQueue(int renderQueue)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] == null)
			{
				continue;
			}
			foreach (Material m in renderers[i].materials)
			{
				m.renderQueue = renderQueue;
			}
		}
	}

	/// <summary>
	/// The colour added to the main renderer's lit colour (charge blink, knock-out); black adds
	/// nothing.
	/// </summary>
	public void SetMainColor(Color color)
	{
		if (mainRenderer == null)
		{
			return;
		}
		foreach (Material m in mainRenderer.materials)
		{
			m.SetColor(MAIN_COLOR, color);
		}
	}

	#endregion

	#region outline

	/// <summary>
	/// An outline for a sprite: a darker copy of the quad, a little larger, just behind it.
	/// </summary>
	public void AddOutline()
	{
		if (rendererOutline != null)
		{
			return;
		}
		GameObject outline = Object.Instantiate(gameObject);
		outline.name = gameObject.name + "Outline";
		outline.transform.parent = tf;
		outline.transform.localPosition = new Vector3(0, 0, 0.01f);
		outline.transform.localRotation = Quaternion.identity;
		outline.transform.localScale = Vector3.one * 1.1f;
		rendererOutline = outline.GetComponent<Renderer>();
		if (rendererOutline != null)
		{
			foreach (Material m in rendererOutline.materials)
			{
				m.color = Color.black;
			}
		}
	}

	public void SetOutlineColor(Color color)
	{
		if (rendererOutline == null)
		{
			return;
		}
		Material[] materials = rendererOutline.materials;
		if (!outlineColored && materials.Length > 0)
		{
			originalOutlineColor = materials[0].GetColor(OUTLINE_COLOR);
		}
		outlineColored = true;
		foreach (Material m in materials)
		{
			m.SetColor(OUTLINE_COLOR, color);
		}
	}

	/// <summary>
	/// Back to the outline's own colour.
	/// </summary>
	public void SetOutlineOff()
	{
		if (rendererOutline == null || !outlineColored)
		{
			return;
		}
		outlineColored = false;
		foreach (Material m in rendererOutline.materials)
		{
			m.SetColor(OUTLINE_COLOR, originalOutlineColor);
		}
	}

	#endregion

	#region trail

	/// <summary>
	/// Makes maxTrail copies of the sprite, free in the world, shown one per frame at the places
	/// the sprite passed while the trail is active. The owner destroys them (VisualEntity.OnDestroy).
	/// </summary>
	public void AddBallTrail(int maxTrail)
	{
		if (hasTrail || maxTrail <= 0)
		{
			return;
		}
		objectsTrail = new GameObject[maxTrail];
		transformsTrail = new Transform[maxTrail];
		meshFilterTrail = new MeshFilter[maxTrail];
		for (int i = 0; i < maxTrail; i++)
		{
			GameObject copy = Object.Instantiate(gameObject);
			copy.name = gameObject.name + "Trail" + i;
			copy.transform.parent = null;
			copy.SetActive(false);
			objectsTrail[i] = copy;
			transformsTrail[i] = copy.transform;
			meshFilterTrail[i] = copy.GetComponent<MeshFilter>();
		}
		trailIndex = 0;
		hasTrail = true;
		trailActive = false;
	}

	public void SetBallTrailActive(bool active)
	{
		if (!hasTrail || active == trailActive)
		{
			return;
		}
		trailActive = active;
		if (!active)
		{
			for (int i = 0; i < objectsTrail.Length; i++)
			{
				if (objectsTrail[i] != null)
				{
					objectsTrail[i].SetActive(false);
				}
			}
			trailIndex = 0;
		}
	}

	/// <summary>
	/// Once a frame after the ball moved: the shadow stays on the stage floor under the ball, and
	/// the oldest trail copy is moved to where the ball is drawn now.
	/// </summary>
	public void UpdateBallShadowAndTrail(BallEntity ball)
	{
		if (rendererShadow != null)
		{
			Vector3 pos = tf.position;
			rendererShadow.transform.position = new Vector3(pos.x, (float)World.instance.stageMin.y, pos.z + 0.01f);
			rendererShadow.gameObject.SetActive(gameObject.activeSelf);
		}

		if (!hasTrail || !trailActive)
		{
			return;
		}
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		Transform trail = transformsTrail[trailIndex];
		trail.position = tf.position;
		trail.rotation = tf.rotation;
		trail.localScale = tf.lossyScale;
		UpdateUv(meshFilterTrail[trailIndex].mesh, mirrored ? Side.LEFT : Side.RIGHT);
		objectsTrail[trailIndex].SetActive(true);
		trailIndex = (trailIndex + 1) % objectsTrail.Length;
	}

	#endregion
}
