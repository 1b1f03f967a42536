/*
 * Follows its master character with smoothing, as a child of the master's party, and shows its
 * visuals only while the party is out of base and visible. On becoming visible it snaps to the
 * master before showing and raises onVisible. Each frame it then eases position and rotation
 * toward the master at speed times frame time. Subclasses add behaviour in OnInitialize, which
 * runs after placement.
 */
using UnityEngine;

public class BattleCharOption : MonoBehaviour
{
  public GameObject visualRoot;
  public float speed = 0f;

  public event System.Action onVisible;

  protected BattleChar master { get; private set; }
  protected PartyBehaviour masterParty { get; private set; }

  protected virtual void OnInitialize()
  {
  }

  public void Initialize(BattleChar master, PartyBehaviour masterParty)
  {
    this.master = master;
    this.masterParty = masterParty;

    visualRoot.SetActive(false);

    transform.SetParent(masterParty.transform, false);
    transform.position = master.transform.position;
    transform.rotation = master.transform.rotation;

    visualRoot.SetActive(true);

    OnInitialize();
  }

  private void LateUpdate()
  {
    // Does nothing before Initialize sets both owners, or after either is destroyed.
    if (!master || !masterParty)
      return;

    bool active = !masterParty.isInBase && masterParty.IsVisible();
    if (active && !visualRoot.activeSelf)
    {
      // Snaps before showing, so the option does not visibly glide in from where it was hidden.
      transform.position = master.transform.position;
      transform.rotation = master.transform.rotation;
      visualRoot.SetActive(true);
      if(onVisible != null)
        onVisible();
    }
    else if (!active && visualRoot.activeSelf)
    {
      visualRoot.SetActive(false);
    }

    if (!visualRoot.activeSelf)
      return;

    // For example, speed 10 at 60 fps closes about a sixth of the gap each frame, and Lerp caps
    // the factor at 1.
    float t = Time.deltaTime * speed;
    transform.position = Vector3.Lerp(transform.position, master.transform.position, t);
    transform.rotation = Quaternion.Lerp(transform.rotation, master.transform.rotation, t);
  }
}
