using UnityEngine;

/// <summary>
/// Cube hex coordinates. A valid hex has X + Y + Z = 0.
/// </summary>
[System.Serializable]
public class HexCoords {
	
	[SerializeField]
	private int _x;
	
	[SerializeField]
	private int _y;
	
	[SerializeField]
	private int _z;
	
	public HexCoords(int x, int y, int z) {
		_x = x;
		_y = y;
		_z = z;
	}
	
	public int X {
		get { return _x; }
	}
	
	public int Y {
		get { return _y; }
	}
	
	public int Z {
		get { return _z; }
	}
	
	
	/// <summary>
	/// Culls hex coords from the array
	/// </summary>
	/// <param name="x">x array index</param>
	/// <param name="y">y array index</param>
	public static HexCoords FromArrayIndex(int x, int y) {
		int qx = x;
		// Works in integer arithmetic. Array (3,5) gives r = 5 - 3/2 = 4, s = -7, so the result is
		// (3,-7,4).
		int rz = Mathf.RoundToInt(y - (x + mod(x, 1)) / 2);
		
		int sy = -qx -rz;
		return new HexCoords(qx,sy,rz);
	}
	
	public static Vector2 ToArrayIndex(HexCoords c) {
		Vector2 ret = Vector2.zero;
		ret.x = c.X;
		// The inverse of FromArrayIndex: (3,-7,4) maps back to (3,5).
		ret.y = Mathf.RoundToInt(c.Z + (c.X + mod(c.X,1)) / 2);
		return ret;
	}
	
	public static Vector2 ToArrayIndex(int x, int y, int z) {
		Vector2 ret = Vector2.zero;
		ret.x = x;
		ret.y = Mathf.RoundToInt(z + (x + mod(x,1)) / 2);
		return ret;
	}
	
	public static HexCoords FromPosition(Vector3 pos) {
		return FromPosition(pos.x, pos.y, pos.z);
	}
	
	
	/// <summary>
	/// Culls hex coordinates from a given x and z position.
	/// </summary>
	/// <param name="xp">float x position</param>
	/// <param name="yp">float y position</param>
	/// <param name="zp">float z position</param>
	/// <returns>the culled hex coordinates from the given x and z positions</returns>
	public static HexCoords FromPosition(float xp, float yp, float zp) {
		// Undoes the 1.5 column and sqrt(3) row spacing of the mesh. The y position is not used.
		float qx = (xp / 1.5f);
		float rz = ((zp / 1.7320508f) - (qx + mod((int)qx,1)) / 2);
		float sy = -qx - rz;
		
		int rqx = Mathf.RoundToInt(qx);
		int rsy = Mathf.RoundToInt(sy);
		int rrz = Mathf.RoundToInt(rz);
		
		// Rounding each component separately can break q + s + r = 0. The component with the
		// largest rounding error is recomputed from the other two.
		if( ( rqx + rsy + rrz ) != 0) {
			// NEED TO NORMALISE
			
			float dqx = Mathf.Abs(qx - rqx);
			float dsy = Mathf.Abs(sy - rsy);
			float drz = Mathf.Abs(rz - rrz);
			
			float maxD = Mathf.Max(dqx, Mathf.Max(dsy, drz));
			
			if ( maxD == dqx ) {
				rqx = -rsy - rrz;
			}
			else if ( maxD == dsy ) {
				rsy = -rqx -rrz;
			}
			else {
				rrz = -rqx - rsy;
			}
		}
        
		return new HexCoords(rqx, rsy, rrz);
	}
	
	/// <summary>
	/// Gives a non-negative remainder for positive m: mod(-1,3) is 2.
	/// </summary>
	public static int mod(int x, int m) {
		int r = x%m;
		return r<0 ? r+m : r;
	}
	
}
