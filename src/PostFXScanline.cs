/*
 * Renders an expanding scan ring from a world position as a depth-based image effect. ActivateScan
 * resets the scan distance to zero and enables the component. Update grows the distance with
 * BG-scaled time and disables the component once the distance passes the camera's far clip plane.
 * OnRenderImage draws a full-screen quad. The quad carries a ray toward each frustum corner, which
 * lets the shader rebuild world positions from depth.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostFXScanline : MonoBehaviour
{
	private Shader _shaderPostFXCircle;
	public Material _material;
	private Camera _camera;
    public Vector3 scanPosition;
    public float scanWidth = 6;
    public float speed = 60;

    /// <summary>
    /// The distance starts at 100, and Update adds BG-scaled time to it until it passes the
    /// camera's far clip plane.
    /// </summary>
    private float _scanlineDist = 100;

    void Start()
    {
        CreateMaterial();

		_camera = GetComponent<Camera> ();
		// The scan shader reads the camera depth texture, so Start requests it here.
		_camera.depthTextureMode = DepthTextureMode.Depth;

        _material.SetFloat("_ScanWidth", scanWidth);
        _material.SetVector("_ScanPos", scanPosition);
    }

    void Update()
    {
		if (BG.timeScale != 0) {
			_scanlineDist += Time.deltaTime * BG.timeScale * speed;
		}
        // Passing the far plane ends the scan. For example, with speed 60 and far 1000, the scan
        // lasts about 16.7 seconds at timeScale 1.
        if (_scanlineDist > _camera.farClipPlane)
        {
            enabled = false;
        }
    }

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
        if (_material == null)
            CreateMaterial();

        // When disabled or without a material, the frame is copied through unchanged.
        if (enabled == false || _material == null)
        {
            Graphics.Blit(source, destination);
            return;
        }

        _material.SetFloat("_ScanDistance", _scanlineDist);
        RaycastCornerBlit(source, destination, _material);
    }

    private void CreateMaterial()
    {
        if (_shaderPostFXCircle == null)
        {
            _shaderPostFXCircle = Shader.Find("LL/ScanlineShader");
        }
        _material = new Material(_shaderPostFXCircle);
        _material.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
    }

    public void ActivateScan(Vector2f pScanPos)
    {
        enabled = true;
        _scanlineDist = 0;
        scanPosition = (Vector3)pScanPos;
        // The position goes to _WorldSpaceScannerPos, while Start writes _ScanPos.
        _material.SetVector("_WorldSpaceScannerPos", scanPosition);
    }

    // Stores the normal of the near plane corners in the four channels of a matrix
    private void RaycastCornerBlit(RenderTexture source, RenderTexture dest, Material mat)
    {
        // Each corner ray starts as forward ± right ± up, scaled by the tangent of half the field
        // of view, with the aspect ratio applied to the right axis.
        float camFar = _camera.farClipPlane;
        float camFov = _camera.fieldOfView;
        float camAspec = _camera.aspect;

        // For a 60° vertical FOV the half angle is 30°, whose tangent is about 0.577.
        float fovWHalf = camFov * 0.5f;

        Vector3 toRight = _camera.transform.right * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspec;
        Vector3 toTop = _camera.transform.up * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

        Vector3 TopLeft = (_camera.transform.forward - toRight + toTop);
        // All four corners are symmetric, so they share this length. Each ray is normalized and
        // scaled to it, which makes every corner reach the far plane along its own direction.
        float camScale = TopLeft.magnitude * camFar;

        TopLeft.Normalize();
        TopLeft *= camScale;

        Vector3 TopRight = (_camera.transform.forward + toRight + toTop);
        TopRight.Normalize();
        TopRight *= camScale;

        Vector3 BottomRight = (_camera.transform.forward + toRight - toTop);
        BottomRight.Normalize();
        BottomRight *= camScale;

        Vector3 BottomLeft = (_camera.transform.forward - toRight - toTop);
        BottomLeft.Normalize();
        BottomLeft *= camScale;

        // The quad draws straight into dest with the shader's first pass; source is bound as
        // _MainTex.
        RenderTexture.active = dest;

        mat.SetTexture("_MainTex", source);

        GL.PushMatrix();
        GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

        mat.SetPass(0);

        GL.Begin(GL.QUADS);

        // Texture coordinate set 0 carries the screen UV, and set 1 carries the corner ray that
        // the GPU interpolates across the quad.
        GL.MultiTexCoord2(0, 0.0f, 0.0f);
        GL.MultiTexCoord(1, BottomLeft);
        GL.Vertex3(0.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 0.0f);
        GL.MultiTexCoord(1, BottomRight);
        GL.Vertex3(1.0f, 0.0f, 0.0f);

        GL.MultiTexCoord2(0, 1.0f, 1.0f);
        GL.MultiTexCoord(1, TopRight);
        GL.Vertex3(1.0f, 1.0f, 0.0f);

        GL.MultiTexCoord2(0, 0.0f, 1.0f);
        GL.MultiTexCoord(1, TopLeft);
        GL.Vertex3(0.0f, 1.0f, 0.0f);

        GL.End();
        GL.PopMatrix();
    }
}
