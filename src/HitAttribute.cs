/*
 * Tags a GameObject with a hit attribute and maps that attribute to a colour. Each member whose
 * name starts with three numbers gets those numbers as its red, green and blue bytes. For example,
 * _0_128_255 gives (0, about 0.502, 1). KingWarp, CameraHit, Jump and Max have no such prefix, so
 * they fall through to cyan.
 */
using UnityEngine;

public class HitAttribute : MonoBehaviour
{
	/// <summary>
	/// Unless it is set in the Inspector, this holds enum value 0, _255_0_0_None, which GetColor
	/// turns into pure red.
	/// </summary>
	public HitAttribute.eHitAttribute Attribute;

    private static Color MakeColor(int r, int g, int b)
    {
		// Dividing by 255.0f avoids integer division, so 128 becomes about 0.502 and not 0. The
		// three-argument constructor sets alpha to 1.
		return new Color( r/255.0f, g/255.0f, b/255.0f) ;
    }

    public Color GetColor()
    {
		Color color;
		switch (Attribute)
		{
			case eHitAttribute._0_0_128_Turntable:
			color = MakeColor(0,0,128);break;
			case eHitAttribute._0_0_255_WaterSurface:
			color = MakeColor(0,0,255);break;
			case eHitAttribute._0_128_0_WallClimbFree:
			color = MakeColor(0,128,0);break;
			case eHitAttribute._0_128_128_BottomOfSea:
			color = MakeColor(0,128,128);break;
			case eHitAttribute._0_128_255:
			color = MakeColor(0,128,255);break;
			case eHitAttribute._0_255_0_NoReactionNoSlope:
			color = MakeColor(0,255,0);break;
			case eHitAttribute._0_255_128_MapSemiTranslucent:
			color = MakeColor(0,255,128);break;
			case eHitAttribute._0_255_255_SpecialCamera:
			color = MakeColor(0,255,255);break;
			case eHitAttribute._128_0_0_WallClimbDisabled:
			color = MakeColor(128,0,0);break;
			case eHitAttribute._128_0_128:
			color = MakeColor(128,0,128);break;
			case eHitAttribute._128_0_255:
			color = MakeColor(128,0,255);break;
			case eHitAttribute._128_128_0:
			color = MakeColor(128,128,0);break;
			case eHitAttribute._128_128_128_MapLoopFog:
			color = MakeColor(128,128,128);break;
			case eHitAttribute._128_128_255:
			color = MakeColor(128,128,255);break;
			case eHitAttribute._128_255_0:
			color = MakeColor(128,255,0);break;
			case eHitAttribute._128_255_128:
			color = MakeColor(128,255,128);break;
			case eHitAttribute._128_255_255:
			color = MakeColor(128,255,255);break;
			case eHitAttribute._255_0_0_None:
			color = MakeColor(255,0,0);break;
			case eHitAttribute._255_0_128:
			color = MakeColor(255,0,128);break;
			case eHitAttribute._255_0_255_SpeedCheckOff:
			color = MakeColor(255,0,255);break;
			case eHitAttribute._255_128_128:
			color = MakeColor(255,128,128);break;
			case eHitAttribute._255_128_255:
			color = MakeColor(255,128,255);break;
			case eHitAttribute._255_255_0:
			color = MakeColor(255,255,0);break;
			case eHitAttribute._255_255_128:
			color = MakeColor(255,255,128);break;
			case eHitAttribute._48_0_48_MapLoop:
			color = MakeColor(48,0,48);break;
			// This branch also catches any integer cast to the enum that matches no member.
			default:
			color = Color.cyan;break;
		}
		return color;
    }

	private void Start()
	{
		
	}

	private void Update()
	{
		
	}

	/// <summary>
	/// Unity stores enum fields as integers, so reordering or inserting members changes which
	/// attribute existing serialized objects hold.
	/// </summary>
	public enum eHitAttribute
	{
		_255_0_0_None,
		_0_0_255_WaterSurface,
		_0_128_128_BottomOfSea,
		_0_255_0_NoReactionNoSlope,
		_0_128_0_WallClimbFree,
		_128_0_0_WallClimbDisabled,
		_0_0_128_Turntable,
		_128_128_0,
		_255_255_0,
		_128_0_128,
		_128_128_255,
		_128_255_128,
		_255_128_128,
		_128_255_255,
		_255_255_128,
		_255_128_255,
		_255_0_255_SpeedCheckOff,
		_48_0_48_MapLoop,
		_128_128_128_MapLoopFog,
		_0_128_255,
		_128_255_0,
		_255_0_128,
		_128_0_255,
		_0_255_128_MapSemiTranslucent,
		_0_255_255_SpecialCamera,
		KingWarp,
		CameraHit,
		Jump,
		Max,
	}
}
