using UnityEngine;

/// <summary>
/// Added by ClearSight to what stands between the camera and the ball: see-through while
/// BeTransparent is called each frame, back to its own colour once a frame passes without a call.
/// </summary>
public class AutoTransparent : MonoBehaviour
{
	public float _Alpha = 0.3f;

	private Renderer _Renderer;
	private Color _Color;
	private bool _Transparent;

	public void BeTransparent()
	{
		if (_Renderer == null)
		{
			_Renderer = GetComponent<Renderer>();
			_Color = _Renderer.material.color;
		}
		_Transparent = true;
		_Renderer.material.color = new Color(_Color.r, _Color.g, _Color.b, _Alpha);
	}

	private void LateUpdate()
	{
		if (!_Transparent && _Renderer != null)
			_Renderer.material.color = _Color;
		_Transparent = false;
	}
}
