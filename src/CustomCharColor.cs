/*
 * Asset holding one colour preset, a base colour and a specular colour, tagged as hair, skin or
 * garment.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CustomCharColor", menuName = "Param/CustomCharColor", order = 1)]
public class CustomCharColor : ScriptableObject
{
	public enum ColorType
	{
		Hair, Skin, Garment
	}
		
	public ColorType 	Type;
	public Color        BaseColor = new Color( 0.5f, 0.5f, 0.5f, 0.5f );
	public Color        SpecShin  = new Color( 0.5f, 0.5f, 0.5f, 0.5f );
}
