// Stand-in for Exploder's ExploderObject: Explode() takes away the objects it covers (tagged "Exploder" within Radius, and itself if ExplodeSelf) instead of shattering them.
using UnityEngine;

namespace Exploder
{
	public class ExploderObject : MonoBehaviour
	{
		public const string Tag = "Exploder";

		public float Radius = 10f;
		public bool ExplodeSelf;
		public bool DestroyOriginalObject;

		public void Explode()
		{
			var center = transform.position;
			foreach (var t in FindObjectsOfType<Transform>())
				if (t.gameObject != gameObject && t.CompareTag(Tag) && (t.position - center).sqrMagnitude <= Radius * Radius)
					TakeAway(t.gameObject);
			if (ExplodeSelf)
				TakeAway(gameObject);
		}

		// The pieces are not drawn, so the object is hidden (or destroyed) at once.
		void TakeAway(GameObject go)
		{
			if (DestroyOriginalObject)
				Destroy(go);
			else
				go.SetActive(false);
		}
	}
}
