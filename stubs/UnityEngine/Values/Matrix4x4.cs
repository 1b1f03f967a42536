// Stand-in for Unity's Matrix4x4: the transform matrix the game's scripts build.
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		/// <summary>
		/// Unity's struct also has m30 to m32, which TRS leaves at zero; this stub has none.
		/// </summary>
		public float m33;

		// Translation * Rotation * Scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
			m.m10 = 2f * (x * y + w * z) * s.x;
			m.m20 = 2f * (x * z - w * y) * s.x;
			m.m01 = 2f * (x * y - w * z) * s.y;
			m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
			m.m21 = 2f * (y * z + w * x) * s.y;
			m.m02 = 2f * (x * z + w * y) * s.z;
			m.m12 = 2f * (y * z - w * x) * s.z;
			m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}
	}
}
