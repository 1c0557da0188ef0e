/// <summary>
/// Renderer roles MAIN, EFFECT, PROP and OUTLINE, numbered zero to three.
/// </summary>
public enum VisualRendererType
{
	MAIN,
	EFFECT,
	PROP,
	OUTLINE
}
