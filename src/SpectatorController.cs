/*
 * Camera-only controller for watching a battle: it follows actors or pans the view but never
 * commands anyone. Initialize must run before Update, because Update uses the camera and HUD
 * references it sets.
 */
using UnityEngine;

public sealed class SpectatorController : ControllerBase
{
	BattleManager batman;
	BattleCamera batcam;
	
	BattleHUD bathud;
	
	Vector3 lastClickPos;
	
	#region override
	public override BattleActor focusedActor { get { return batcam.target; } }
	public override Vector3 cursorPosition {
		get
		{
			float distance;
			Ray pickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			// If the ray misses the ground plane, the cursor reads as Vector3.zero rather than a
			// point in the field.
			if( ControllerBase.GroundPlane.Raycast(pickRay, out distance) ) {
				Vector3 position = pickRay.GetPoint(distance);
				BattleManager.ClampInField(ref position);
				return position;
			}
			return Vector3.zero;
		}
	}
	#endregion override
	
	#region Monobehaviour methods
	void Update()
	{
		if(BattleTime.isPaused) return;
		
		// HUDの表示
		if(bathud.shown)
		{
			// With the always-show setting off, the minimap appears only outside bird's-eye view.
			if(SaveData.alwaysShowMiniMap)
			{
				if(!bathud.minimap)
				{
					bathud.ShowMinimap(true);
				}
			}
			else
			{
				if(batcam.isBirdviewMode)
				{
					if(bathud.minimap)
					{
						bathud.ShowMinimap(false);
					}
				}
				else
				{
					if(!bathud.minimap)
					{
						bathud.ShowMinimap(true);
					}
				}
			}
		}
		
		// Mode and cursor point are read before the toggle, so leaving bird's-eye view with no
		// target centres the camera where the cursor pointed.
		bool birdview = batcam.isBirdviewMode;
		Vector3 pos = cursorPosition;
		
		batcam.Zoom( -Input.GetAxis("Camera Zoom") );
		
		if(Input.GetButtonDown("Birdview"))
			batcam.Birdview(!batcam.isBirdviewMode);
		
		if(birdview && !batcam.isBirdviewMode && !batcam.target)
			batcam.SetPos(pos);
		
		// カメラ注視
		if(Input.GetButtonDown("Move"))
		{
			if(targetActor)
			{
				if(batcam.isBirdviewMode)
				{
					batcam.Birdview(false);
					batcam.SetDistance(batcam.distanceMax);
				}
				batcam.SetTarget(targetActor);
			}
			else
				batcam.SetPos(pos);
		}
		
		if(!batcam.isBirdviewMode)
		{
			if(Input.GetButtonDown("Target"))
				lastClickPos = Input.mousePosition;
			
			if(Input.GetButton("Target"))
			{
				// Pan speed grows with drag distance and is capped per frame. A 100-pixel drag
				// gives 0.2 units a frame, while 200 pixels is clamped to 0.3. Screen y moves the
				// camera along world z.
				Vector3 mouseDelta = ( (Input.mousePosition - lastClickPos) * 0.002f );
				float xRate = Mathf.Clamp(mouseDelta.x, -0.3f, 0.3f);
				float yRate = Mathf.Clamp(mouseDelta.y, -0.3f, 0.3f);
				Vector3 move = new Vector3(xRate, 0f, yRate);
				batcam.SetPos(batcam.GetPos() + move);
			}
		}
		
	}
	#endregion Monobehaviour methods
	
	#region public methods
	public void Initialize()
	{
		// BattleManagerを探す
		batman = BattleManager.instance;
		
		// 参照取得
		batcam = batman.battleCamera;
		batcam.Birdview(true);
		
		bathud = batman.hud;
		bathud.HideSpecaDisplay();	// 戦力表示を消す
		
		// ツリー親子関係
		transform.SetParent(batman.transform, false);
	}
	#endregion public methods
}
