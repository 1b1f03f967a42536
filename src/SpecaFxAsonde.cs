using UnityEngine;
using System.Collections;

/// <summary>
/// Draws a tether from caster to victim through three physics nodes pulled toward evenly spaced
/// anchors; the line needs five positions.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class SpecaFxAsonde : MonoBehaviour
{
    public LineRenderer line;
    public Transform begin, end;
    public Transform[] anchors = new Transform[3];
    public Rigidbody[] nodes = new Rigidbody[3];

    /// <summary>
    /// Set by the card that throws the effect: it flies at speed (units per second) and is gone
    /// after time seconds; zero time keeps it until the tether ends.
    /// </summary>
    public Vector3 speed;
    public float time;

    private PartyBehaviour caster, victim;
    private BuffEffect casterBuff, victimBuff;

    private static readonly Vector3 yOffset = new Vector3(0.0f, 1.25f, 0.0f);
    /// <summary>
    /// Both ends are raised 1.25 units; the middle anchor sways 0.2 units sideways, and the outer
    /// anchors sit halfway between each end and the middle.
    /// </summary>
    private void UpdateAnchorPos()
    {
        Vector3 a = begin.position + yOffset, b = end.position + yOffset;
        anchors[1].position = (a + b) * 0.5f;
        anchors[1].position += Vector3.right * Mathf.Sin(Time.time * 3.0f) * 0.2f;

        anchors[0].position = (a + anchors[1].position) * 0.5f;
        anchors[2].position = (b + anchors[1].position) * 0.5f;
    }

    public void Initialize(PartyBehaviour caster, PartyBehaviour victim, float time)
    {
        this.caster = caster;
        this.victim = victim;

        begin = caster.leaderCharRoot.transform;
        end = victim.leaderCharRoot.transform;

        // Only the side that controls a party adds its buff, so a buff is added once across the
        // network.
        if (caster.isUnderControl) caster.AddBuff<BuffAsondeUp>(caster, 0, time);
        if (victim.isUnderControl) victim.AddBuff<DebuffAsondeTaunt>(caster, 0, time);

        UpdateAnchorPos();
        // Nodes start on their anchors so the rope does not snap in from the origin on its first
        // frame.
        for (int i = 0; i < nodes.Length; ++i) nodes[i].MovePosition(anchors[i].position);
    }

    private void OnDestroy()
    {
        // Ending the tether early also ends both buffs, so they never outlive the visual.
        if (casterBuff) casterBuff.Dismiss();
        if (victimBuff) victimBuff.Dismiss();
    }

    /// <summary>
    /// The buffs may be added a frame or more after Initialize, so it polls until each component
    /// exists before tracking.
    /// </summary>
    private IEnumerator Start()
    {
        // The tether waits for Initialize; a thrown effect may never get one.
        while (!caster) yield return null;
        while (!casterBuff)
        {
            casterBuff = caster.GetComponent<BuffAsondeUp>();
            yield return null;
        }
        while (!victimBuff)
        {
            victimBuff = victim.GetComponent<DebuffAsondeTaunt>();
            yield return null;
        }

        for (; ; )
        {
            yield return null;

            // The tether removes itself once either fighter dies or either buff is gone.
            if (!caster.isAlive || !victim.isAlive || !casterBuff || !victimBuff)
            {
                Destroy(gameObject);
                yield break;
            }

            UpdateAnchorPos();

            line.SetPosition(0, begin.position + yOffset);
            // Indices 1 to 3 take the node positions, so the line's point count must be
            // nodes.Length plus 2.
            for (int i = 0; i < nodes.Length; ++i) line.SetPosition(1 + i, nodes[i].position );
            line.SetPosition(4, end.position + yOffset);
        }
    }

    /// <summary>
    /// Moves in frame time, since cards throw it while battle time stands still.
    /// </summary>
    private void Update()
    {
        transform.position += speed * Time.deltaTime;
        if (time > 0.0f)
        {
            time -= Time.deltaTime;
            if (time <= 0.0f) Destroy(gameObject);
        }
    }
}
