/*
 * Records the target object's local position and rotation once per physics step into seven curves,
 * then writes them into an AnimationClip that can be played back on the target's Animation
 * component. OnGUI buttons drive it. StartRecord makes fresh curves and raises a flag; FixedUpdate
 * consumes the flag on the next step, then adds one key per curve per step. StopRecord writes the
 * curves into the clip. Starting and stopping only take effect while the write toggle is on.
 */
using UnityEngine;

public class RecordAnimation : MonoBehaviour {

	public GameObject _animObj;
	Transform _trAnimObj;

	float nowTime = 0;
	bool recStart = false;
	bool isRecording = false;
	bool isPlaying = false;
	/// <summary>
	/// Write toggle: StartRecord and StopRecord return at once while it is false, and switching it
	/// on stops any playback.
	/// </summary>
	bool isCanWrite = false;

	public AnimationClip clip;

	AnimationCurve posXCurve;
	AnimationCurve posYCurve;
	AnimationCurve posZCurve;

	AnimationCurve rotXCurve;
	AnimationCurve rotYCurve;
	AnimationCurve rotZCurve;
	AnimationCurve rotWCurve;

	static RecordAnimation instance;
	public static RecordAnimation Instance
	{
		get
		{
			return instance;
		}
	}

	void Awake ()
	{
		instance = this;
	}

	void Start () {

		if (clip != null && _animObj != null)
		{
			_animObj.GetComponent<Animation> ().AddClip (clip, clip.name);
		}

		if( _animObj != null )
		{
			_trAnimObj = _animObj.transform;
		}

	}

	void OnGUI () {

		// The three buttons are 95 px wide and sit side by side around the screen centre, at
		// offsets -95, +5 and +105.
		if (GUI.Button (new Rect (Screen.width/2 -95 , 50, 95, 20), isRecording ? "Stop" : "Recording"))
		{
			if( isRecording )
			{
				StopRecord ();
			}
			else
			{
				StartRecord ();
			}
		}

		if(GUI.Button (new Rect ( Screen.width/2 +5 , 50, 95, 20), isPlaying ? "Stop" : "Play"))
		{
			if( isPlaying )
			{
				if (_animObj.GetComponent<Animation>() != null)
				{
					_animObj.GetComponent<Animation>().Stop ();
				}
				isPlaying = false;
			}
			else
			{
				PlayAnim ();
			}
		}

		if( GUI.Button (new Rect ( Screen.width/2 +105 , 50, 95, 20), isCanWrite ? "Can write" : "No write"))
		{
			isCanWrite = !isCanWrite;

			if( isCanWrite && isPlaying )
			{
				_animObj.GetComponent<Animation>().Stop ();
				isPlaying = false;
			}
		}

	}

	void FixedUpdate () {

		if(recStart)
		{
			// Resetting here, rather than in StartRecord, puts the first key of a new take at time
			// 0 on a physics step.
			nowTime = 0;
			recStart = false;
			_trAnimObj = _animObj.transform;

			if(isPlaying)
			{
				if (_animObj.GetComponent<Animation>() != null)
				{
					_animObj.GetComponent<Animation>().Stop ();
				}
				isPlaying = false;
			}
		}

		if(isRecording)
		{

			// Each key sits at the accumulated step time; with a fixedDeltaTime of 0.02, fifty
			// steps give keys at 0, 0.02 … 0.98 s.
			posXCurve.AddKey(nowTime,_trAnimObj.localPosition.x);
			posYCurve.AddKey(nowTime,_trAnimObj.localPosition.y);
			posZCurve.AddKey(nowTime,_trAnimObj.localPosition.z);

			// The quaternion's four components are keyed as separate curves, matching the
			// localRotation.x/y/z/w bindings set in StopRecord.
			rotXCurve.AddKey(nowTime,_trAnimObj.localRotation.x);
			rotYCurve.AddKey(nowTime,_trAnimObj.localRotation.y);
			rotZCurve.AddKey(nowTime,_trAnimObj.localRotation.z);
			rotWCurve.AddKey(nowTime,_trAnimObj.localRotation.w);

			nowTime += Time.fixedDeltaTime;
		}
	}

	public void StartRecord(){

		if( isCanWrite == false )
		{
			return;
		}

		posXCurve = new AnimationCurve();
		posYCurve = new AnimationCurve();
		posZCurve = new AnimationCurve();

		rotXCurve = new AnimationCurve();
		rotYCurve = new AnimationCurve();
		rotZCurve = new AnimationCurve();
		rotWCurve = new AnimationCurve();

		recStart = true;
		isRecording = true;
	}

	public void StopRecord(){

		if( isCanWrite == false )
		{
			return;
		}

		isRecording = false;

		// The empty path binds each curve to the Transform of the object playing the clip.
		clip.SetCurve (string.Empty,typeof(Transform),"localPosition.x",posXCurve);
		clip.SetCurve (string.Empty,typeof(Transform),"localPosition.y",posYCurve);
		clip.SetCurve (string.Empty,typeof(Transform),"localPosition.z",posZCurve);

		clip.SetCurve (string.Empty,typeof(Transform),"localRotation.x",rotXCurve);
		clip.SetCurve (string.Empty,typeof(Transform),"localRotation.y",rotYCurve);
		clip.SetCurve (string.Empty,typeof(Transform),"localRotation.z",rotZCurve);
		clip.SetCurve (string.Empty,typeof(Transform),"localRotation.w",rotWCurve);

	}
	
	void PlayAnim()
	{
		if (clip != null && _animObj != null)
		{
			// Adding the clip again before CrossFade registers it under its name on the Animation
			// component; CrossFade then blends into it over 0.1 s.
			_animObj.GetComponent<Animation>().AddClip (clip, clip.name);
		}
		_animObj.GetComponent<Animation> ().CrossFade (clip.name, 0.1f);
		isPlaying = true;
	}
}
