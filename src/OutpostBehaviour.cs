/*
 * Battle actor for a team's fixed outpost or home base; slot HomebaseID is the home base and other
 * slots are outposts. InitializeRP runs on every peer through an RPC and sets team, slot, HP,
 * status, ring size and colors, which the per-frame code then reads. Each frame Update sets
 * isProtected from nearby parties, and LateUpdate consumes the isSieged flag set by Siege to draw
 * the ring and, on the controlling instance, deal timed damage. Damage and healing to an outpost
 * are mirrored onto its team's home base, and the HUD gauge follows.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public sealed class OutpostBehaviour : BattleActor
{
	public override Vector3 position {
		get {
			return transform.position;
		}
	}

	public override Quaternion rotation {
		get {
			return Quaternion.LookRotation (teamID == 0 ? Vector3.right : Vector3.left);
		}
	}
	
	public override Vector3 forward {
		get {
			return teamID == 0 ? Vector3.right : Vector3.left;
		}
	}
	
	public override bool isAlive {
		get {
			return !isDead;
		}
	}
	
	public override bool IsSelectable (int selectorTeamID)
	{
		return !isDead;
	}
	
	public override void NotifyStatusUpdate ()
	{
	}

	public override void SetOverlayColor (Color color)
	{
	}

	public override int CalcDamage (BattleActor attacker, ref bool isCritical)
	{
		// ダメージ量計算
		if (attacker is PartyBehaviour) {
			// Only party attackers do damage: COST 10 and INT 16 give 2 * 2 + 20 = 24 before
			// ApplyDamageAbsorb, and any other attacker deals 0.
			float damage = (attacker.status.COST / 5.0f) * (attacker.status.INT / 8.0f) + 20;
			return status.ApplyDamageAbsorb (damage);
		}
		return 0;
	}

	// 鉄壁
	public int ironwall {
		get;
		private set;
	}

	// 防護範囲内にいるかどうか
	public bool isProtected {
		get;
		private set;
	}

	public float sqrOuterRingSize {
		get;
		private set;
	}

	// 距離チェック用
	public bool IsInRange(PartyBehaviour party)
	{
		if (!isAlive) return false;
		// Compares squared distances with sqrOuterRingSize, so no square root is needed; a dead
		// outpost never reports a party in range.
		return otherParties.Any (o => o.party == party && o.sqrDistance <= sqrOuterRingSize);
	}
	
	public void ClampInRange (ref Vector3 destination)
	{
		Vector3 direction = destination - position;
		// A destination on or beyond the ring is pulled to 95% of the radius along the same
		// direction: with outerRingSize 10, a point 12 away lands 9.5 away.
		if (direction.sqrMagnitude >= sqrOuterRingSize) {
			destination = position + direction.normalized * outerRingSize * 0.95f;
		}
	}

	public GameObject protectCircle;
	public GameObject outerRing;
	public float outerRingSize;
	public GameObject ironwallBarrier;
	public AudioClip seIronwallBarrier;
	public ParticleSystem ironwallBreak;
	public AudioClip seIronwallBreak;
	public ParticleSystem siegeSparkles;
	public float siegeDamageInterval;

	// 受動
	public void Show (bool shown)
	{
		// モデル表示切り替え
		transform.GetChild (0).gameObject.SetActive (shown);
		
		// 影オブジェクト表示切り替え
		if (blobShadow) {
			blobShadow.SetActive (shown);
		}
	}
	public void Initialize(int teamID, int partyID)
	{
		// Sent to every peer, this one included, so each copy runs InitializeRP with the same
		// values.
		JALDADOR.NetworkUtility.RPC<int, int> (this, RPCMode.All, InitializeRP, teamID, partyID);
	}

	[RPC]
	void InitializeRP (int team, int party)
	{
		teamID = team;
		partyID = party;
		actorID = batman.RegisterBattleActor (this);
		transform.SetParent (batman.teamRoot [teamID], true);

		// 本陣は 1000、他は 250
		maxHP = partyID == HomebaseID ? HomebaseHP : OutpostHP;
		currentHP = maxHP;
		status = new Status (maxHP, OutpostATK, 0, 0, 0);

		sqrOuterRingSize = outerRingSize * outerRingSize;
		outerRingColor = BattleManager.GetTeamColor (teamID, 1);
		siegedColor = BattleManager.GetTeamColor (1 - teamID, 1);

		blobShadow = (GameObject)Instantiate (batman.blobShadowPrefab, transform.position, transform.rotation);
		blobShadow.transform.SetParent (transform, true);
	}

	// 退却処理
	public override void BeginDepop ()
	{
		outerRing.SetActive (false);
		SoundManager.PlaySE (seDepop);
		if (transform.GetChild (0).gameObject.activeSelf)
			Instantiate (deadParticlePrefab, transform.position, Quaternion.identity);
		StartCoroutine (DepopCoroutine ());
	}
	
	IEnumerator DepopCoroutine ()
	{
		Vector3 basePos = transform.position;
		iTween tween = iTween.MoveAdd (gameObject, iTween.Hash ("y", -3, "easeType", iTween.EaseType.easeInQuart, "time", 5));
		// iTween sinks the outpost 3 units over 5 seconds while this loop jitters x and z around
		// the start; it ends once the tween component is gone.
		while (tween) {
			if(tween.enabled) transform.position = new Vector3 (basePos.x + Random.Range(-0.1f,0.1f), transform.position.y, basePos.z + Random.Range(-0.1f,0.1f));
			yield return new WaitForSeconds (0.03f);
		}
	}

	// 鉄壁を設定する
	public void SetIronWall (int amount)
	{
		ironwall = amount;
		if (amount > 0) {
			ironwallBarrier.SetActive (true); // ビジュアル有効化
		} else {
			ironwallBarrier.SetActive (false); // ビジュアル無効化
		}
	}

	// 鉄壁を削る
	public void BreakIronWall ()
	{
		// The new count is computed here and sent, so every peer sets the same value instead of
		// each decrementing its own.
		JALDADOR.NetworkUtility.RPC<int> (this, RPCMode.All, BreakIronWallRP, ironwall - 1);
	}
	
	// 鉄壁を削る
	[RPC]
	void BreakIronWallRP (int ironwall)
	{
		this.ironwall = ironwall;
		if (ironwall > 0) {
			// 鉄壁が削れただけの場合
			SoundManager.PlaySE (seIronwallBarrier);
			StartCoroutine (IronwallFlash ());
		} else {
			// 鉄壁が破られた場合
			SoundManager.PlaySE (seIronwallBreak);
			ironwallBarrier.SetActive (false);
			ironwallBreak.Play ();
		}
	}

	IEnumerator IronwallFlash ()
	{
		Color c = ironwallBarrier.renderer.material.color;
		ironwallBarrier.renderer.material.color = Color.white;
		yield return null;
		ironwallBarrier.renderer.material.color = c;
	}

	/// <summary>
	/// Set by Siege and cleared by each LateUpdate, so a siege lasts only while Siege keeps being
	/// called every frame.
	/// </summary>
	bool isSieged;

	public void Siege ()
	{
		isSieged = true;
	}

	void UpdateTeamGauge ()
	{
		// Slot 0 drives sub gauge 1, the home base the main gauge and any other slot sub gauge 2;
		// 125 of 250 HP shows 0.5.
		if (partyID == 0) {
			batman.hud.SetSubGauge1Value (teamID, (float)currentHP / (float)maxHP);
		} else if (partyID == HomebaseID) {
			batman.hud.SetGaugeValue (teamID, (float)currentHP / (float)maxHP);
		} else {
			batman.hud.SetSubGauge2Value (teamID, (float)currentHP / (float)maxHP);
		}
	}

	// ダメージを受けた
	void OnDamage (BattleActor attacker, int amount, int actualAmount, bool critical)
	{
		PartyBehaviour party = attacker as PartyBehaviour;
		if (party) {
			batman.SetLastAttackParty(party);
		}
		// On the controlling instance, damage an outpost takes also comes off the home base, so
		// the home base gauge reflects losses at every outpost.
		if (isUnderControl && partyID != HomebaseID) {
			batman.outposts [teamID, HomebaseID].Damage (null, actualAmount, false);
		}
		
		// ゲージの更新
		UpdateTeamGauge ();
	}

	// 回復を受けた
	void OnHeal (BattleActor healer, int amount, int actualAmount, bool overdose)
	{
		if (isUnderControl && partyID != HomebaseID) {
			batman.outposts [teamID, HomebaseID].Heal (null, actualAmount, false);
		}
		
		// ゲージの更新
		UpdateTeamGauge ();
	}

	// 死亡
	void OnDead (BattleActor attacker)
	{
		// Only non-home-base slots queue a retreat event, and every death stops the siege effects.
		if (partyID != HomebaseID) {
			batman.QueueRetreatEvent (this);
		}
		OnGameOver ();
	}
	
	// ゲームオーバー
	void OnGameOver ()
	{
		// パーティクルを消す
		siegeSparkles.Stop ();
		siegeSparkles.Clear ();
		audio.enabled = false;
	}
	
	// ポーズ対応
	void OnDisable ()
	{
		audio.Pause ();
	}

	// 防護範囲が近くにあるかどうか調べる
	void Update ()
	{
		if (isDead || BattleTime.time == 0) {
			return;
		}
		
		isProtected = otherParties.Any (o => o.party.teamID == teamID && o.sqrDistance <= sqrOuterRingSize &&
                                        o.party.IsSelectable (teamID));
	}

	void LateUpdate ()
	{
		if (isDead || BattleTime.time == 0) {
			return;
		}
		
		// 防護範囲演出
		if (isProtected) {
			protectCircle.SetActive (true);
			// Protected rings pulse their alpha between 0.2 and 0.5; unprotected ones stay at 0.5.
			siegedColor.a = outerRingColor.a = 0.35f + 0.15f * Mathf.Sin (BattleTime.time * 5);
		} else {
			protectCircle.SetActive (false);
			siegedColor.a = outerRingColor.a = 0.5f;
		}
		
		// 防護範囲の演出
		if (isSieged) {
			// 防護範囲にいると発動
			isSieged = false;
			
			// ダメージを与える
			if (isUnderControl) {
				siegeTimer += BattleTime.deltaTime;
				// Subtracting keeps the overflow: interval 1 and timer 1.2 leave 0.2 toward the
				// next hit.
				if (siegeTimer >= siegeDamageInterval) {
					siegeTimer -= siegeDamageInterval;
					
					// クリティカル判定用
					bool isCritical = false;
					
					// 距離チェック
					foreach (OtherParty otherParty in otherParties.Where(o => o.party.IsSelectable(teamID))) {
						// The loop stops at the first selectable party outside the ring, so any
						// parties after it in otherParties are skipped.
						if (otherParty.sqrDistance > sqrOuterRingSize) break;
						otherParty.party.Damage (this, otherParty.party.CalcDamage (this, ref isCritical), isCritical);
					}
				}
			}
			
			outerRing.renderer.material.color = siegedColor;
			// The ring keeps the pulsed alpha while the protect circle gets the same color fully
			// opaque; the alpha is set again at the start of the next LateUpdate.
			siegedColor.a = 1;
			protectCircle.renderer.material.color = siegedColor;

			if (!siegeSparkles.isPlaying) siegeSparkles.Play ();
			if (!audio.isPlaying) audio.Play ();
			audio.volume = SoundManager.volumeSE * SoundManager.masterVolume;
		} else {
			siegeTimer = 0;
			
			outerRing.renderer.material.color = outerRingColor;
			outerRingColor.a = 1;
			protectCircle.renderer.material.color = outerRingColor;

			if (siegeSparkles.isPlaying) siegeSparkles.Stop ();
			if (audio.isPlaying) audio.Stop ();
		}
	}
	
	Color outerRingColor;
	Color siegedColor;

	GameObject blobShadow;

	float siegeTimer;

	public const int HomebaseID = 1;
	public const int HomebaseHP = 1000;
	public const int OutpostHP = 250;
	// 防護範囲内の敵へのダメージ (最大HPの%)
	public const int OutpostATK = 5;
}
