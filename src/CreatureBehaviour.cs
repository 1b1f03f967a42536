using UnityEngine;

/// <summary>
/// Base for summoned creatures: they count down a lifetime, are never selectable, and take exactly
/// 1 damage per hit.
/// </summary>
public abstract class CreatureBehaviour : BattleActor
{
    protected const float TurnSpeed = 1080.0f;

    public int HP, ATK, INT, RNG, SPD;
    public GameObject summonFxPrefab;
    public Renderer charRenderer;
    public Transform visualRoot;

    protected PartyBehaviour summoner;
    protected BattleChar summonerChar;

    private float timeRemain_;

    protected abstract void OnInitialize();
    protected abstract void OnUpdate();

    // implements BattleActor
    public override Vector3 position { get { return transform.position; } }
    public override Quaternion rotation { get { return transform.rotation; } }
    /// <summary>
    /// Rounded up, so 0.2 seconds left still shows as 1.
    /// </summary>
    public int timeRemain { get { return Mathf.CeilToInt(this.timeRemain_); } }
    public override bool isAlive { get { return this.timeRemain_ > 0.0f && this.currentHP > 0; } }
    public override bool IsSelectable(int selectorTeamID) { return false; }

    public override void SetOverlayColor(Color color)
    {
        if (charRenderer)
            charRenderer.material.SetColor("_Overlay", color);
    }

    public override void NotifyStatusUpdate() { }
    public override void BeginDepop() { }
    // implements BattleActor(END)

    /// <summary>
    /// Sets the creature up for its summoner on every peer: the summoner's team, stats from the
    /// prefab's HP/ATK/INT/RNG/SPD, full HP and time seconds to live.
    /// </summary>
    public void Initialize(PartyBehaviour summoner, int charIndex, float time)
    {
        this.summoner = summoner;
        this.summonerChar = summoner.GetCharByIndex(charIndex);
        teamID = summoner.teamID;
        timeRemain_ = time;

        status = new Status(HP, ATK, INT, RNG, SPD);
        maxHP = currentHP = status.MaxHP;

        actorID = batman.RegisterBattleActor(this);
        onDead += Vanish;

        Instantiate(summonFxPrefab, transform.position, transform.rotation);

        // Subclasses read summoner, summonerChar and status here.
        OnInitialize();
    }

    /// <summary>
    /// A dead or expired creature bursts into its death particle and is gone.
    /// </summary>
    private void Vanish(BattleActor attacker)
    {
        Instantiate(deadParticlePrefab, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }

    public override int CalcDamage(BattleActor attacker, ref bool isCritical)
    {
        isCritical = false;
        return 1;
    }

    private void Update()
    {
        if (batman.isGameOver || !isAlive) return;

        // Time runs down even while frozen.
        this.timeRemain_ -= BattleTime.deltaTime;
        if (isFreezing)
        {
            // While frozen, the lifetime stays just above zero, so the creature cannot expire
            // until the freeze ends.
            if (this.timeRemain_ <= 0.0f) this.timeRemain_ = 0.0001f; 
            return;
        }

        if (this.timeRemain_ > 0.0f) OnUpdate();
        else if (isUnderControl) Die();
    }
}
