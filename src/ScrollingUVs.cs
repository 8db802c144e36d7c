/*
 * After Update each frame, while the renderer is enabled, advances one material's texture offset
 * by the rate in hundredths of a UV per second.
 */
using UnityEngine;

/// <summary>
/// Scrolling UVs.
/// </summary>
public class ScrollingUVs : MonoBehaviour
{
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	
	Vector2 uvOffset = Vector2.zero;
	private Renderer _renderer;
	private Material _material;

	void Start()
	{
		_renderer = GetComponent<Renderer>();
		_material = _renderer.materials[ materialIndex ];
	}
	
	void LateUpdate() 
	{
		if ( _renderer.enabled == false )
		{
			return;
		}

		uvOffset += ( uvAnimationRate / 100 ) * Time.deltaTime;
		
		// Shifting by one whole tile keeps each component near [-0.5, 0.5] without a visible
		// change; for example, 0.51 becomes -0.49.
		if ( uvOffset.x > 0.5 )
		{
			uvOffset.x--;
		}
		else if ( uvOffset.x < -0.5 )
		{
			uvOffset.x++;
		}
		
		if ( uvOffset.y > 0.5 )
		{
			uvOffset.y--;
		}
		else if ( uvOffset.y < - 0.5 )
		{
			uvOffset.y++;
		}
		
		_material.SetTextureOffset( textureName, uvOffset );
	}
}
