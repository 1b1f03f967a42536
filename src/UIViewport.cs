/*
 * Crops the attached camera's viewport to the screen rectangle between two world-space markers,
 * seen through a source camera, and disables it while the top-left marker is inactive.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to a camera allows you to specify an arbitrary source for its viewport.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			if (topLeft.gameObject.activeInHierarchy)
			{
				Vector3 topLeftPoint = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 bottomRightPoint = sourceCamera.WorldToScreenPoint(bottomRight.position);
				
				// Screen y counts up from the bottom, so the bottom-right marker gives the rect's
				// origin y and the height is top minus bottom.
				Rect rect = new Rect(topLeftPoint.x / Screen.width, bottomRightPoint.y / Screen.height,
					(bottomRightPoint.x - topLeftPoint.x) / Screen.width, (topLeftPoint.y - bottomRightPoint.y) / Screen.height);
				
				// Scaling by the height fraction keeps world units the same size as in a
				// full-height view of size fullSize.
				float size = fullSize * rect.height;
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != size) mCam.orthographicSize = size;
				mCam.enabled = true;
			}
			else
			{
				mCam.enabled = false;
			}
		}
	}
}
