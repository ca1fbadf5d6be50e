/*
 * Spins a transform through a full turn around one chosen axis as an NGUI tween. OnUpdate lazily
 * sets the end vector to 360 on that axis, then sets localRotation to the Euler angles of (from −
 * to) × factor, or (to − from) when reversed. Because from stays zero, factor 0.5 on Z gives
 * −180°, or +180° reversed.
 */
using UnityEngine;

[AddComponentMenu("Rotation360")]
public class TweenRotation360 : UITweener
{
	public enum Axis{
		X,Y,Z
	}
	public Axis axis = Axis.Z;
	private Vector3 from = new Vector3(0f,0f,0f);
	private Vector3 to;
	public bool isReversed = false;

	Transform mTrans;

	/// <summary>
	/// Cached version of 'transform'.
	/// </summary>
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	/// <summary>
	/// Tween's current value.
	/// </summary>
	public Quaternion rotation { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }

	private void checkIfInitNeeded()
	{
		// Setup only runs while to is still zero, so Begin clears it to let a new axis take
		// effect.
		if (!Mathf.Approximately(to.x, 0f) || !Mathf.Approximately(to.y, 0f) || !Mathf.Approximately(to.z, 0f)) return;
		if( axis == Axis.X){
			to = new Vector3(360f, 0f, 0f);
		}
		else if (axis == Axis.Y) {
			to = new Vector3(0f, 360f, 0f);
		}
		else if (axis == Axis.Z) {
			to = new Vector3(0f, 0f, 360f);
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>
	protected override void OnUpdate (float factor, bool isFinished)
	{
		this.checkIfInitNeeded ();
		// Axis Y, factor 0.25, not reversed: (0, −360, 0) × 0.25 = (0, −90, 0).
		cachedTransform.localRotation = Quaternion.Euler((isReversed ? to - from : from - to) * factor);
	}

	/// <summary>
	/// Start the tweening operation.
	/// </summary>
	static public TweenRotation360 Begin (GameObject go, float duration, Axis axis)
	{
		TweenRotation360 comp = UITweener.Begin<TweenRotation360>(go, duration);
		comp.axis = axis;
		comp.to = Vector3.zero;
		// A zero or negative duration jumps straight to the end state and disables the tween.
		if (duration <= 0)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
