/*
 * Base for battle controllers, giving the focused actor, cursor position and a shared ground plane
 * at height 0.
 */
using UnityEngine;

public abstract class ControllerBase : MonoBehaviour
{
	/*************/
	// sub factories

	protected static readonly Plane GroundPlane = new Plane (Vector3.up, 0);

	/**********/
	// accessors

	static public BattleActor targetActor;
	public abstract BattleActor focusedActor { get; }
	public abstract Vector3 cursorPosition { get; }

	/*****************/
	// private methods

	private void LateUpdate ()
	{
		// Unity runs LateUpdate after every Update, so a targetActor set during a frame is cleared
		// before the next one.
		targetActor = null;
	}

	private void OnGameOver ()
	{
		DestroyImmediate (gameObject);
	}
}
