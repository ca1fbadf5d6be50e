using UnityEngine;

public static class Vector3Extensions
{

	/// <summary>
	/// Sets the x of the vector3
	/// </summary>
	/// <returns>a copy fo the Vector3 with the x changed.</returns>
	/// <param name="v">This Vector3</param>
	/// <param name="newX">New x value.</param>
	public static Vector3 changeX(this Vector3 v, float newX)
	{
		v.x = newX;
		return v;
	}
	/// <summary>
	/// Vector3 is a struct, so v is a copy; only the returned vector carries the new value.
	/// </summary>
	public static Vector3 changeY(this Vector3 v, float newY)
	{
		v.y = newY;
		return v;
	}
	public static Vector3 changeZ(this Vector3 v, float newZ)
	{
		v.z = newZ;
		return v;
	}
}
