/*
 * Shows a floating graze, heal or damage number above a battle actor for 1.4 seconds and keeps it
 * from overlapping other such numbers. Initialize picks the text, size and colours from the
 * amount, adds the popup to a shared static queue and starts a 0.2 s upward tween. LateUpdate then
 * re-projects the actor into HUD coordinates each frame, blinks critical hits, and pushes the
 * popup up or down past any other queued popup it overlaps. Destroyed popups are dropped only from
 * the front of the queue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

[SelectionBase]
public class DamageDisplay : MonoBehaviour {
	private const float DisplayTime = 1.4f;

	public UILabel label;

	// 衝突判定用の仮想のキャラクター範囲（控えめ）
	const float collideW = 20f;
	const float collideH = 10f;

	BattleCamera	batcam;
	BattleActor		victim;
	float			endTime;

	bool critical;
	Color normalTop;
	Color normalBtm;

	static Queue<DamageDisplay> displayed = new Queue<DamageDisplay>();

	static readonly Color grazeTop = Utils.ColorRGB(0xB4,0xB4,0xFF);
	static readonly Color grazeBtm = Utils.ColorRGB(0x50,0x50,0xFF);
	static readonly Color grazeEff = Utils.ColorRGB(0x00,0x00,0x18);
	static readonly Color healTop = Utils.ColorRGB(0x00,0xE6,0x32);
	static readonly Color healBtm = Utils.ColorRGB(0x00,0xA0,0x00);
	static readonly Color healEff = Utils.ColorRGB(0x00,0x18,0x00);
	static readonly Color critTop = Utils.ColorRGB(0xFF,0xB4,0x20);
	static readonly Color critBtm = Utils.ColorRGB(0xC8,0x64,0x00);

	/// <summary>
	/// An amount of 0 shows "GRAZE!". A negative amount is a heal shown as its absolute value, so
	/// -35 shows "35" in green. A positive amount is damage, and it counts as critical when big is
	/// set. A critical saves the label's own gradient so that LateUpdate can alternate between it
	/// and the critical colours.
	/// </summary>
	public void Initialize(BattleActor victim, int amount, bool big) {
		displayed.Enqueue(this);
		batcam = BattleManager.exists ? BattleManager.instance.battleCamera : FindObjectOfType<BattleCamera>();
		this.victim = victim;
		endTime = Time.realtimeSinceStartup + DisplayTime;
		label.depth = -1;

		if (amount == 0) {
			label.fontSize = 16;
			label.text = "GRAZE!";
			label.gradientTop = grazeTop;
			label.gradientBottom = grazeBtm;
			label.effectColor = grazeEff;
		} else if (amount < 0) {
			label.fontSize = big ? 22 : 18;
			label.text = Mathf.Abs(amount).ToString();
			label.gradientTop = healTop;
			label.gradientBottom = healBtm;
			label.effectColor = healEff;
		} else if (big) {
			critical = true;
			normalTop = label.gradientTop;
			normalBtm = label.gradientBottom;
			label.fontSize = 22;
			label.text = amount.ToString();
			label.gradientTop = critTop;
			label.gradientBottom = critBtm;
		} else {
			label.fontSize = 18;
			label.text = amount.ToString();
		}

		iTween.MoveTo(label.gameObject, iTween.Hash("islocal", true, "y", label.transform.localPosition.y+30f, "time", 0.2f, "easetype", iTween.EaseType.easeOutQuart));
	}

	void OnGameOver() {
		Destroy(gameObject);
	}

	void LateUpdate() {
		// The lifetime is measured in unscaled real time, but a popup whose time is up stays
		// visible while the battle is paused and is destroyed on the first unpaused frame.
		if (Time.realtimeSinceStartup >= endTime && !BattleTime.isPaused) {
			OnGameOver();
			return;
		}

		if (critical) {
			// The value (int)(t*15) changes every 1/15 s, so the colours flip at that rate: at
			// t=10.0 it is 150, which is even, so the normal colours show; at t=10.07 it is 151,
			// so the critical colours show.
			if ((int)(Time.realtimeSinceStartup*15)%2 == 0) {
				label.gradientTop = normalTop;
				label.gradientBottom = normalBtm;
			} else {
				label.gradientTop = critTop;
				label.gradientBottom = critBtm;
			}
		}

		// The point 2.6 units above the victim is projected to the viewport (0..1), then centred
		// and scaled to HUD pixels. For example, x=0.75 with a HUD width of 960 gives 240.
		var p = batcam.mainCamera.WorldToViewportPoint(victim.position + 2.6f*Vector3.up);
		p.x = Mathf.Floor((p.x-0.5f)*BattleHUD.Width);
		p.y = Mathf.Floor((p.y-0.5f)*BattleHUD.Height);
		p.z = 0;

		// 画面に出ている別のダメダメを選択
		while (!displayed.Peek()) displayed.Dequeue();  // Remove destroyed instances
		// The query is lazy, so it is evaluated again on every pass of the retry loop.
		var others = from o in displayed where o != this select o;

		// とりあえず５回試行
		var tries = 5;
		bool conflicted;
		do {
			conflicted = false;
			foreach (var o in others) {
				// 衝突判定用の矩形を作る
				var r = new Rect(p.x-collideW, p.y+collideH, 40, collideW);
				var op = o.transform.localPosition;
				var or = new Rect(op.x-collideW, op.y+collideH, 40, collideW);

				// 衝突チェック
				if (r.Overlaps(or)) {
					--tries;
					conflicted = true;
					// Here or.y is the other popup's y plus 10. If the other popup is at y=100 and
					// this one is at 112, then 112>=110, so this one moves to 121. If this one is
					// at 105, it moves to 79.
					if (p.y >= or.y) {
						// 近い方の真上へ移動（ダメージがヒール数値より上）
						p.y = Mathf.Floor(or.y + 11);
					} else {
						// 近い方の真下へ移動
						p.y = Mathf.Floor(or.y - 31);
					}
				}
			}
		} while (tries > 0 && conflicted);

		// 反映
		transform.localPosition = p;
	}
}
