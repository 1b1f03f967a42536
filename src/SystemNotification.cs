/*
 * A notification strip that starts left of its resting x and slides in to x = -512 in Start. Each
 * MoveUp tweens it 30 units higher, and Close destroys it.
 */
using UnityEngine;

/// 告知
public class SystemNotification : MonoBehaviour
{
    public UISprite line;
    public UILabel label;

    public void Setup(float y, string content, Color lineColor)
    {
        line.color = lineColor;
        Setup(y, content);
    }

    public void Setup(float y, string content)
    {
        label.text = content;
        // The start offset grows with the label: a label width of 100 gives x = -622, and Start
        // slides it to -512.
        transform.localPosition = new Vector3(-512 - (label.width + 10), y, 0);
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    public void MoveUp()
    {
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", -512,
            "y", transform.localPosition.y + 30,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBack,
            "time", 0.3f));
    }

    void Start()
    {
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", -512,
            "islocal", true,
            "easetype", iTween.EaseType.easeOutBack,
            "time", 0.5f));
    }
}
