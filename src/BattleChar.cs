/*
 * Holds one battle character's art, spell-card assets and runtime state. Initialize fixes the team
 * and status, creates the spell-card behaviours (a hidden placeholder when no prefab is given),
 * creates the optional option object and finds the animator. ReplaceSpeca and SwapSpeca change the
 * active card. For the owner team's focused party, they also push the card name, and the cost for
 * the leader, to the HUD.
 */
using UnityEngine;
using JALDADOR;

[SelectionBase]
public sealed class BattleChar : MonoBehaviour
{
  public Texture2D paperdoll;
  public Texture2D namePlate;

  public string victoryText = string.Empty;
  public BattleCharOption optionPrefab;

  public Texture2D[] specaCutin = new Texture2D[3];
  public MovieTexture specaMovie;
  public GameObject[] specaFx = new GameObject[0];
  /// <summary>
  /// Which character the spell cards take this one for (set on the prefab).
  /// </summary>
  public Character character;

  public CharStatus status { get; private set; }

  public int teamID { get; private set; }

  public BattleCharOption option { get; private set; }

  public SpecaBehaviour speca { get; private set; }
  public SpecaBehaviour specaAlt { get; private set; }

  public Animator mainAnimator { get; private set; }

  public int specaCost
  {
    // Musicians pay the team music level on top of the card cost, and the result never drops below
    // 1. For example, cost 2 with level 1 gives 3, and cost 0 with level 0 gives 1. Needs speca,
    // so Initialize must run first.
    get { return Mathf.Max(1, speca.cost + ((isMusician) ? MusicTimer.Find(teamID).level : 0)); }
  }

  public bool isMusician
  {
    get { return (status.skill & SkillBase.SkillMask(SkillType.奏者)) != 0; }
  }

  public void SetCharStatus(CharStatus status)
  {
    this.status = status;
  }

  public void Initialize(int teamID, CharStatus status)
  {
    this.teamID = teamID;
    this.status = status;

    if (status.specaPrefab)
      speca = status.specaPrefab.Instantiate<SpecaBehaviour>();
    else
    {
      // The placeholder card, with an empty area, keeps speca non-null so specaCost and the HUD
      // code can read it.
      speca = new GameObject("Dummy Spell Card").AddComponent<SpecaBehaviour>();
      speca.area = new SpecaBehaviour.SpecaArea();
    }

    speca.gameObject.hideFlags = HideFlags.HideInHierarchy;

    if (status.specaPrefabAlt)
    {
      specaAlt = status.specaPrefabAlt.Instantiate<SpecaBehaviour>();
      specaAlt.gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    // Only created inside a battle, and its own Initialize is not called here.
    if (optionPrefab && BattleManager.exists)
      option = optionPrefab.Instantiate<BattleCharOption>();

    mainAnimator = GetComponentInChildren<Animator>();
  }

  public void ReplaceSpeca(SpecaBehaviour newSpeca)
  {
    speca = newSpeca;

    if (!BattleManager.exists)
      return;

    // Each guard returns quietly, so the card is already replaced even when no HUD update happens.
    if (!BattleManager.instance.battleData.IsOwnerTeam(teamID))
      return;

    var hud = BattleManager.instance.hud;
    if (!hud)
      return;

    var ctrl = Object.FindObjectOfType<ControllerBase>();
    if (!ctrl)
      return;

    var player = ctrl.focusedActor as PartyBehaviour;
    if (!player)
      return;

    // The leader slot gets the name and the cost, while the fellow slot gets only the second name
    // field.
    if (player.leaderChar == this)
    {
      hud.SetSpellCard(speca.specaName, null, false);
      hud.SetSpecaCost(specaCost);
    }
    else if (player.fellowChar == this)
    {
      hud.SetSpellCard(null, speca.specaName, false);
    }
  }

  public void SwapSpeca()
  {
    // The current card goes to the alternate slot first, so a second call swaps the two back.
    var temp = specaAlt;
    specaAlt = speca;
    ReplaceSpeca(temp);
  }
}
