// Stand-in for Unity's GL immediate-mode drawing: every call is accepted and nothing is drawn.
namespace UnityEngine
{
	public static class GL
	{
		public const int LINES = 1;
		public const int TRIANGLES = 4;
		public const int QUADS = 7;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Color(Color c) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
	}
}
