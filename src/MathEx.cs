using UnityEngine;

public static class MathEx
{
	/// <summary>
	/// Cubic Hermite curve from __p0 (t = 0) to __p1 (t = 1) with the tangents __t0 and __t1.
	/// </summary>
	public static Vector2 Hermite(Vector2 __p0, Vector2 __p1, Vector2 __t0, Vector2 __t1, float __t)
	{
		float __t2 = __t * __t;
		float __t3 = __t2 * __t;
		
		float __h00 = 2.0f * __t3 - 3.0f * __t2 + 1.0f;
		float __h10 = __t3 - 2.0f * __t2 + __t;
		float __h01 = -2.0f * __t3 + 3.0f * __t2;
		float __h11 = __t3 - __t2;
		
		return __p0 * __h00 + __t0 * __h10 + __p1 * __h01 + __t1 * __h11;
	}
	
	/// <summary>
	/// Angle in degrees from __from to __to, -180..180, positive counter-clockwise.
	/// </summary>
	public static float SignedAngle(Vector2 __from, Vector2 __to)
	{
		float __cross = __from.x * __to.y - __from.y * __to.x;
		float __dot = __from.x * __to.x + __from.y * __to.y;
		
		return Mathf.Atan2(__cross, __dot) * Mathf.Rad2Deg;
	}
}
