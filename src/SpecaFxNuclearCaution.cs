/*
 * Scrolls two UI textures in opposite horizontal directions for two seconds, then destroys its own
 * game object.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxNuclearCaution : MonoBehaviour {
	public UITexture texTop;
	public UITexture texBtm;

	IEnumerator Start() {
		yield return new WaitForSeconds(2f);
		Destroy(gameObject);
	}

	void Update() {
		float speed = Time.deltaTime * 0.5f;

		// Rect is a struct, so the edited copy must be assigned back to take effect.
		Rect r0 = texTop.uvRect;
		r0.x += speed;
		texTop.uvRect = r0;

		Rect r1 = texBtm.uvRect;
		r1.x -= speed;
		texBtm.uvRect = r1;
	}
}
