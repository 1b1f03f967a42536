/*
 * A HUD label that floats above a creature and shows its remaining seconds. It destroys itself
 * once the creature is dead or gone. It is hidden while battle time is paused, and it blinks red
 * and white in the last three seconds.
 */
using UnityEngine;

public class CreatureCountDown : MonoBehaviour
{
    private CreatureBehaviour target;
    private BattleCamera batcam;
    private UILabel label;
    private Color defaultColor;

    public void Initialize(CreatureBehaviour target)
    {
        this.target = target;
        this.batcam = BattleManager.instance.battleCamera;
        this.label = GetComponent<UILabel>();
        defaultColor = label.color;
        label.enabled = false;
    }

    private void LateUpdate()
    {
        if (!target || !target.isAlive)
        {
            Destroy(gameObject);
            return;
        }

        label.enabled = !BattleTime.isPaused;
        if (!label.enabled) return;

        // The point 2.6 units above the creature is turned into a viewport position, centred, and
        // scaled to HUD pixels. For example, viewport x 0.75 with a Width of 960 gives 240.
        Vector3 pos = batcam.mainCamera.WorldToViewportPoint(target.position + UnityEngine.Vector3.up * 2.6f);
        pos.x = Mathf.Floor((pos.x - 0.5f) * BattleHUD.Width);
        pos.y = Mathf.Floor((pos.y - 0.5f) * BattleHUD.Height);
        pos.z = 0.0f;
        transform.localPosition = pos;

        var time = target.timeRemain;
        label.text = time.ToString();
        if (time <= 3)
        {
            // The colour flips every tenth of a second of Unity time: blink 0 gives red and blink
            // 1 gives white.
            var blink = Mathf.FloorToInt(Time.time * 10.0f) % 2;
            label.color = new Color(1, blink, blink, 1);
        }
        else
        {
            label.color = defaultColor;
        }
    }
}
