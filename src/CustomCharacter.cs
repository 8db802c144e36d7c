/*
 * A customisable crowd character that plays legacy Animation clips picked by sex and activity,
 * tints its own copy of the material, rescales its skeleton height and walks along sampled Bezier
 * curves. Walking runs in one of two ways. The first is the WalkTrajectory coroutine, started by
 * Start when AutoActivate is set, which chains through Trajectories according to the wrap mode.
 * The second is StartWalkTrajectory followed by an outside caller running UpdateWalkTrajectory
 * every frame. Both interpolate between low-resolution curve samples at HeightScale units per
 * second. The single-path mode calls DestroyMeFn when it ends; the coroutine does so only in Once
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NodeCanvas.StateMachines;
using Syritro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = System.Object;
using Random = UnityEngine.Random;

public class CustomCharacter : MonoBehaviour
{
	public enum WrapType
	{
		Once,
		Loop,
		PingPong
	}
	
	public enum Activity
	{
		Sit,
		Stand,
		Walking,
	}

	public enum ColorSetType
	{
		Skin = 0,
		Hair = 1,
		Garment1 = 2,
		Garment2 = 3,
		Count = 4,
	}
		
	public Action<CustomCharacter> DestroyMeFn;
	
	
	public WrapType CharacterWrapType;
	

	
	public Activity CharacterActivity;
	
	/// <summary>
	/// The root's rest height is subtracted from the sampled path height. OriginalRootPosition
	/// picks one of these values by IsMale.
	/// </summary>
	public static float cOriginalRootPositionMale = 0.953f;
	public static float cOriginalRootPositionFemale = 0.985f;
	/// <summary>
	/// SetHeightScale adds this above the foot bone when it repositions the root.
	/// </summary>
	public static float cFootHeightFemale = 0.15f;
	public static float cFootHeightMale = 0.085f;
	
	public float OriginalRootPosition { get { return IsMale ? cOriginalRootPositionMale : cOriginalRootPositionFemale; } }
	public float FootHeight { get { return IsMale ? cFootHeightMale : cFootHeightFemale; } }	
	
	
	public float RootXMotion;
	public float RootYMotion;
	public float RootZMotion;
	
	/// <summary>
	/// Both garment slots use colours of the Garment type.
	/// </summary>
	public static readonly Dictionary<ColorSetType, CustomCharColor.ColorType> ColorTypeMap = new Dictionary<ColorSetType, CustomCharColor.ColorType>()
	{
		{ColorSetType.Skin, CustomCharColor.ColorType.Skin}, 
		{ColorSetType.Hair, CustomCharColor.ColorType.Hair},
		{ColorSetType.Garment1, CustomCharColor.ColorType.Garment},
		{ColorSetType.Garment2, CustomCharColor.ColorType.Garment},
	};
	
	public bool AutoActivate = true;
	
	[HideInInspector] public Transform RootBone;
	[HideInInspector] public Transform[] FootBones;
	

	public float HeightScale = 1f;
	public bool IsMale = false;
	[HideInInspector] public Transform[] BoneList;

	/// <summary>
	/// These arrays are indexed by ColorSetType value, so their order must match Skin, Hair,
	/// Garment1, Garment2 and the _colorSets array.
	/// </summary>
	private readonly string[] shaderColNames = { "_SkinColor", "_HairColor", "_GarmentColor1", "_GarmentColor2" };
	private readonly string[] shaderSpecNames = { "_SpecSkin", "_SpecHair", "_SpecGarment1", "_SpecGarment2" };

    private string _animationFormat = string.Empty;
	
	[SerializeField] private Texture2D _mainTexture;
	[SerializeField] private CustomCharColor[] _colorSets = new CustomCharColor[(int)ColorSetType.Count];

	public static readonly Color DefaultCol = new Color( 0.5f, 0.5f, 0.5f, 0.5f ); 
	
	public SkinnedMeshRenderer MeshRenderer;
	private Animation _animation;
	
	[SerializeField] private Material _currentCustomMaterial;
	[SerializeField] private Material _origMaterial;
	
	public BezierSpline[] Trajectories;

	private Vector3[] _curvePos = new Vector3[0];
	private Vector3[] _curveDir = new Vector3[0];
	private float _passedTime = 0;
	private bool _finished = false;
	private float _totalDistance = 0;
	private float _movementSpeed;
	private float _stepDistance = 0;
	private string _animName;


	bool _walkingActive = false;
	
	public bool IsVisible { get { return MeshRenderer != null && MeshRenderer.isVisible; } }
	
	/// <summary>
	/// Copies the shared material once and assigns the copy back to the renderer, so texture,
	/// colour and fog changes affect only this character.
	/// </summary>
	private void EnsureWorkMaterial()
	{
		if (MeshRenderer && _currentCustomMaterial == null )
		{
			_currentCustomMaterial = Instantiate( MeshRenderer.sharedMaterial );
			MeshRenderer.sharedMaterial = _currentCustomMaterial;
		}
	}
	
	private void Awake()
	{
		_animation = GetComponent<Animation>();
        // Clip names are built from this format: Walk_Fwd becomes CustomMale_Walk_Fwd. IsMale must
        // be set before Awake, because later changes do not rebuild the format.
        _animationFormat = IsMale ? "CustomMale_{0}" : "CustomFemale_{0}";
	}

	private void Start()
	{
        if (AutoActivate)
        {
            if (CharacterActivity == Activity.Sit && _animation)
            {
                _animation.Play(String.Format(_animationFormat, "Seated_00"));
            }
            if (CharacterActivity == Activity.Stand && _animation)
            {
                _animation.Play(String.Format(_animationFormat, "Stand_00"));
            }
            if (CharacterActivity == Activity.Walking)
            {
                StartCoroutine(WalkTrajectory());
            }
        }
    }

	public void UpdateWalkTrajectory( )
	{
		if( _walkingActive == false )
		{
			return;
		}
		
		_passedTime += Time.deltaTime;
		float passedDistance = _passedTime * _movementSpeed;

		// Samples are treated as evenly spaced. For example, a length of 10 with 5 samples gives
		// steps of 2.5, so a distance of 3 gives src 1, dst 2 and amount 0.2. Past the end, both
		// indices clamp to the last sample.
		int srcIndex = Mathf.Min( _curvePos.Length - 1, (int)( passedDistance / _stepDistance ) );
		int dstIndex = Mathf.Min( _curvePos.Length - 1, srcIndex + 1 );
		float amount = (passedDistance % _stepDistance) / _stepDistance;
		
		Vector3 srcPos = _curvePos[srcIndex];
		Vector3 dstPos = _curvePos[dstIndex];
		
		Vector3 srcDir = _curveDir[srcIndex];
		Vector3 dstDir = _curveDir[dstIndex];
		
		Vector3 position = Vector3.Lerp( srcPos, dstPos, amount );
		Vector3 direction = Vector3.Lerp( srcDir, dstDir, amount );
		
		transform.localRotation = Quaternion.LookRotation( direction );
		
		// The root motion fields offset the sample position, and the root's rest height is
		// subtracted from y.
		transform.localPosition = position + new Vector3( RootXMotion, RootYMotion-OriginalRootPosition, RootZMotion );
		bool finished = passedDistance >= _totalDistance;
		
		if( finished )
		{
			_walkingActive = false;
			_animation.Stop( _animName );
			// In CrowdManager this callback hides the character and removes it from the active
			// list.
			DestroyMeFn( this );
		}
	}
	
	public void StartWalkAnimation()
	{
		_animName = String.Format( _animationFormat, "Walk_Fwd" );
		if( _animation )
		{
			_animation.Play( _animName );
			var state = _animation[_animName];
			if( state )
			{
				// A random start phase keeps crowd members from stepping in sync.
				state.normalizedTime = Random.value;
			}
		}
	}

	public void StartWalkTrajectory( BezierSpline trajectory )
	{
		StartWalkAnimation();
		// Speed scales with height, so a scale of 1.2 walks 1.2 units per second.
		_movementSpeed = 1 * HeightScale;
		Vector3[] curvePos = new Vector3[0];
		Vector3[] curveDir = new Vector3[0];
		// If the trajectory is missing or cannot be sampled, walking stays off even though the
		// walk clip has already started.
		if( trajectory && trajectory.GetLoResCurveSample( ref curvePos, ref curveDir ) )
		{
						

			_curvePos = curvePos;
			_curveDir = curveDir;
			_passedTime = 0;
			_totalDistance = trajectory.Length;
			_stepDistance = _totalDistance / (curvePos.Length - 1);
			
			_walkingActive = true;
		}
	}
	
	public IEnumerator WalkTrajectory()
	{
		// This only warns. The loop below then ends at once, because no trajectory is found.
		if (Trajectories.Length < 1)
		{
			Log.Warn(Tag.Character, "Character {0} has activity walking set without trajectories set", name );
		}
		var anim_name = String.Format(_animationFormat, "Walk_Fwd");
		if (_animation)
		{
			_animation.Play( anim_name );
			var state = _animation[anim_name];
			if ( state )
			{
				state.normalizedTime = Random.value;
			}
		}

		float movementSpeed = 1 * HeightScale;
		int trajectoryCounter = 0;
		
		bool forward = true;
		
		while (true)
		{
			BezierSpline trajectory = trajectoryCounter < Trajectories.Length? Trajectories[trajectoryCounter] : null;
			
			Vector3[] curvePos = new Vector3[0];
			Vector3[] curveDir = new Vector3[0];
			// A null entry or failed sampling ends the coroutine.
			if ( trajectory == null || trajectory.GetLoResCurveSample(ref curvePos, ref curveDir) == false)
			{
				break;
			}
			
			float totalDistance = trajectory.Length;
			float passedTime = 0;
			bool finished = false;
			
			float stepDistance = totalDistance / (curvePos.Length - 1);
			while (!finished)
			{
				passedTime += Time.deltaTime;
				float passedDistance = passedTime * movementSpeed;

				int srcIndex = Mathf.Min(curvePos.Length - 1, (int) (passedDistance / stepDistance));
				int dstIndex = Mathf.Min(curvePos.Length - 1, srcIndex + 1);
				float amount = (passedDistance % stepDistance) / stepDistance;

				// Walking backwards mirrors the index. With 5 samples, forward index 1 becomes 3
				// and the target becomes 2, so the same progress runs from the curve's end.
				if( forward == false )
				{
					srcIndex = Mathf.Max( 0, curvePos.Length - 1 - srcIndex );
					dstIndex = Mathf.Max( 0, srcIndex - 1 );
				}
				
				Vector3 srcPos = curvePos[srcIndex];
				Vector3 dstPos = curvePos[dstIndex];

				Vector3 srcDir = curveDir[srcIndex];
				Vector3 dstDir = curveDir[dstIndex];
				
				Vector3 position = Vector3.Lerp(srcPos, dstPos, amount);
				Vector3 direction = Vector3.Lerp(srcDir, dstDir, amount);
				
				if( forward == false )
				{
					// Rotates the interpolated tangent 180 degrees about y so the character faces
					// the way it travels.
					direction = Quaternion.LookRotation(Vector3.back) * direction;
				}
				
				transform.localRotation = Quaternion.LookRotation( direction );
				
				transform.localPosition = position + new Vector3( RootXMotion, RootYMotion-OriginalRootPosition, RootZMotion );
				finished = passedDistance >= totalDistance;

				if (finished)
				{
					// Loop restarts at the first trajectory. PingPong walks the last trajectory
					// again, then the list backwards; when the counter drops below 0, it turns
					// forward again at index 0.
					trajectoryCounter += forward? 1 : -1;
					if ( trajectoryCounter == Trajectories.Length )
					{
						if( CharacterWrapType == WrapType.Once )
						{
							_animation.Stop( anim_name );
							DestroyMeFn( this );
							trajectoryCounter = Trajectories.Length - 1;						
						}
						else if( CharacterWrapType == WrapType.Loop )
						{
							trajectoryCounter = 0;
						}
						else if( forward )
						{
							trajectoryCounter = Trajectories.Length - 1;						
							forward = false;
						}
					}
					if( trajectoryCounter < 0 )
					{
						trajectoryCounter = 0;
						forward = true;
					}
				}
				// Takes one step per frame.
				yield return null;
			}
		}
    }
	
	public void SetFog( Color fogColor )
	{
		EnsureWorkMaterial();
		_currentCustomMaterial.SetColor( "_FogColor", fogColor );
	}

	public void UpdateMaterial()
	{
		if (!_currentCustomMaterial)
		{
			return;
		}

		if (_mainTexture != null)
		{
			_currentCustomMaterial.mainTexture = _mainTexture;
		}
		for (int i = 0; i < _colorSets.Length; ++i)
		{
			CustomCharColor colorSet = _colorSets[i];
			// An empty slot falls back to the mid-grey DefaultCol.
			_currentCustomMaterial.SetColor( shaderColNames[i], colorSet != null ? colorSet.BaseColor : DefaultCol );			
			_currentCustomMaterial.SetColor( shaderSpecNames[i], colorSet != null ? colorSet.SpecShin : DefaultCol);
		}
	}
	
	public Texture2D GetTexture()
	{
		return _mainTexture;
	}
	
	public void SetTexture( Texture2D texture )
	{
		EnsureWorkMaterial();
		
		_mainTexture = texture;
		UpdateMaterial();
	}

	public CustomCharColor GetColorSet( ColorSetType setType )
	{
		return _colorSets[(int)setType];
	}

	public void SetColorSet( ColorSetType setType, CustomCharColor colorSet )
	{
		EnsureWorkMaterial();	

		_colorSets[(int)setType] = colorSet;
		UpdateMaterial();	
	}

	public void SetActivity( Activity activity, List<BezierSpline> trajectories, WrapType wrapType )
	{
		CharacterActivity = activity;
		// Only takes effect if called before Start, because Start reads the activity once.
		Trajectories = trajectories.ToArray();
		CharacterWrapType = wrapType;
	}

	public void SetHeightScale( float factor )
	{
		// Does nothing unless the root bone is set, the bone list is non-empty and there are
		// exactly two foot bones.
		if (!RootBone || BoneList.Length == 0 || FootBones.Length != 2)
		{
			return;
		}
		float currentScale = HeightScale;
		
		foreach( var bone in BoneList )
		{
			var localPos = bone.localPosition;
			// Heights are rescaled relative to the current scale. Going from 1 to 1.1 moves a
			// bone's y from 0.5 to 0.55.
			bone.localPosition = new Vector3( localPos.x, factor * localPos.y / currentScale, localPos.z );
		}		


		float footHeight = FootBones[0].position.y;
		// The root's new local height is its world height above the first foot plus FootHeight.
		// For example, 0.9 with a male foot gives 0.985.
		float rootHeight = RootBone.position.y - footHeight;

		RootBone.localPosition = new Vector3( 0, rootHeight + FootHeight, 0 );
		
		HeightScale = factor;
	}	
}
