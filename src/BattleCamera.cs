/*
 * Drives a battle camera rig that eases each LateUpdate toward a followed actor, a fixed clamped
 * point, or the fixed birdview centre. The rig transform carries position and pitch, while the
 * child camera sits at distanceVector along local z, so a distance change becomes a local offset.
 * SetDistance derives the pitch from the distance, and Zoom steps the distance and flips into or
 * out of birdview at the far limit. BackupState and RestoreState keep a stack of snapshots.
 * Gray-out and twirl are animated by iTween calling the private handlers by name, and Shake adds a
 * random offset on top of the smoothed position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class BattleCamera : MonoBehaviour
{
  public Camera mainCamera;

  public Vignetting vignetting;
  public ColorCorrectionCurves colorCorrection;
  public TwirlEffect twirl;

  /// <summary>
  /// Multiplied by frame time to give the Lerp factor in LateUpdate, and Lerp clamps that factor to
  /// 0..1. For example, 5 at 60 fps moves about 8% of the remaining way each frame, and 0 keeps the
  /// rig still.
  /// </summary>
  public float zoomSpeed = 0f;

  public float distanceMin = 0f;
  public float distanceMax = 0f;

  public float birdviewAngle = 0f;
  public float birdviewDistance = 0f;
  public Vector3 birdviewCenter = default(Vector3);

  public SpecaAreaRenderer specaAreaRenderer;

  private Quaternion angleQuaternion;
  private Vector3 distanceVector;
  /// <summary>
  /// Width of the allowed distance range, set once in Awake and used to scale both the pitch and
  /// zoom steps.
  /// </summary>
  private float distanceSize;
  private Vector3 shakeOffset = Vector3.zero;

  private Vector3 targetPos;
  /// <summary>
  /// Distance last chosen outside birdview. Birdview overwrites targetDist but not this, so leaving
  /// birdview returns to it.
  /// </summary>
  private float lastDist;

  public BattleActor target { get; private set; }

  public bool isBirdviewMode { get; private set; }

  /// <summary>
  /// The battle's camera (BattleManager.battleCamera).
  /// </summary>
  public static BattleCamera main
  {
    get { return BattleManager.instance.battleCamera; }
  }

  /// <summary>
  /// While set, the camera holds its place and does not follow its target.
  /// </summary>
  public bool blockMove { get; set; }

  private float targetAngle
  {
    set { angleQuaternion = Quaternion.Euler(value, 0f, 0f); }
  }

  /// <summary>
  /// Stored negated in distanceVector.z, so the child camera sits behind the rig along its local z
  /// axis.
  /// </summary>
  private float targetDist
  {
    get { return -distanceVector.z; }
    set { distanceVector.z = -value; }
  }

  private struct CameraState
  {
    public float zoomSpeed;
    public bool isBirdview;
    public BattleActor target;
    public Vector3 position;
    public float distance;
    public float vignetting;
  }

  public void BackupState()
  {
    // position records targetPos, which LateUpdate refreshes from the target each frame. Snapshots
    // come back out in last-in, first-out order.
    backupStates.Push(new CameraState()
    {
      zoomSpeed = zoomSpeed,
      isBirdview = isBirdviewMode,
      target = target,
      position = targetPos,
      distance = targetDist,
      vignetting = vignetting.intensity
    });
  }

  public void RestoreState()
  {
    if (backupStates.Count <= 0)
      return;

    // Order matters here. SetPos clears target, so SetTarget must follow it. SetDistance also sets
    // lastDist before Birdview(false) reads it back, and Birdview(true) then overrides the
    // distance and pitch.
    var state = backupStates.Pop();
    zoomSpeed = state.zoomSpeed;
    SetPos(state.position);
    SetTarget(state.target);
    SetDistance(state.distance);
    Birdview(state.isBirdview);
    vignetting.intensity = state.vignetting;
  }

  private Stack<CameraState> backupStates;

  private void Awake()
  {
    mainCamera.depthTextureMode = DepthTextureMode.Depth;
    backupStates = new Stack<CameraState>();
    distanceSize = distanceMax - distanceMin;
    // Starts midway through the range. For example, min 10 and max 20 give distance 15 and,
    // through SetDistance, a pitch of 32.5 degrees.
    SetDistance(distanceMin + distanceSize / 2f);
  }

  public void SetPos(Vector3 position)
  {
    target = null;
    targetPos = position;
    // Passed by ref so the field clamp writes straight into the stored point.
    BattleManager.ClampInField(ref targetPos);
  }

  /// <summary>
  /// Returns the followed actor's live position when one is set, otherwise the stored point. The
  /// birdview centre is never returned.
  /// </summary>
  public Vector3 GetPos()
  {
    if (target)
      return target.position;
    else
      return targetPos;
  }

  public void SetTarget(BattleActor target)
  {
    this.target = target;
  }

  public void SetDistance(float value)
  {
    SetDistance(value, false);
  }

  public void SetDistance(float value, bool ignoreLimit)
  {
    if (ignoreLimit)
    {
      // Unclamped, so the pitch formula below can go outside 25..40 degrees.
      targetDist = lastDist = value;
    }
    else
    {
      targetDist = lastDist = Mathf.Clamp(value, distanceMin, distanceMax);
    }

    // Pitch rises linearly from 25 degrees at distanceMin to 40 at distanceMax. For example, min
    // 10, max 20 and distance 12.5 give 25 + 0.25 * 15 = 28.75.
    targetAngle = 25f + (targetDist - distanceMin) / distanceSize * 15f;
  }

  public void Zoom(float amount)
  {
    if (isBirdviewMode)
    {
      // Zooming in leaves birdview at the far distance. While noCameraZoom is set, birdview cannot
      // be left this way.
      if (amount < 0f && SaveData.noCameraZoom == false)
      {
        targetDist = lastDist = distanceMax;
        Birdview(false);
      }
    }
    else
    {
      // Zooming out while already at the far limit switches to birdview instead of clamping, or
      // just holds distanceMax when noCameraZoom is set.
      if (amount > 0f && targetDist >= distanceMax)
      {
        if (SaveData.noCameraZoom)
        {
          targetDist = distanceMax;
        }
        else
        {
          Birdview(true);
        }
      }
      else
      {
        // Each unit of amount moves half the range. For example, with a range of 10, amount -0.2
        // shifts the distance by -1 before clamping.
        SetDistance(targetDist + amount * (distanceSize / 2f));
      }
    }
  }

  public void Birdview(bool active)
  {
    isBirdviewMode = active;

    if (active)
    {
      // Sets distance and pitch directly, bypassing SetDistance so lastDist keeps the value from
      // before birdview.
      targetDist = birdviewDistance;
      targetAngle = birdviewAngle;
    }
    else
    {
      SetDistance(lastDist);
    }
  }

  public void GrayOut(float duration)
  {
    colorCorrection.enabled = true;
    if (duration > 0f)
    {
      colorCorrection.saturation = 1f;
      // iTween calls GrayOutTweenHandler by name each step, easing saturation from 1 to 0 over the
      // duration. colorCorrection stays enabled afterwards.
      iTween.ValueTo(gameObject, iTween.Hash(
          "from", 1,
          "to", 0,
          "time", duration,
          "easetype", iTween.EaseType.linear,
          "onupdate", "GrayOutTweenHandler"));
    }
    else
    {
      colorCorrection.saturation = 0f;
    }
  }

  public void TwirlEffect(float duration)
  {
    twirl.enabled = true;
    if (duration > 0f)
    {
      // With no positive duration the effect is only enabled and its angle is left as it was.
      twirl.angle = 0f;
      iTween.ValueTo(gameObject, iTween.Hash(
          "from", 0,
          "to", 360,
          "time", duration,
          "easetype", iTween.EaseType.linear,
          "onupdate", "TwirlTweenHandler"));
    }
  }

  public void Shake(float duration, float power)
  {
    StartCoroutine(ShakeCoroutine(duration, power));
  }

  private IEnumerator ShakeCoroutine(float duration, float power)
  {
    // Counts Time.time rather than BattleTime. If shakes overlap, each one writes shakeOffset, and
    // the first to finish resets it to zero.
    float endTime = Time.time + duration;

    while (Time.time < endTime)
    {
      shakeOffset = new Vector3(
          Random.Range(-power, power),
          Random.Range(-power, power),
          Random.Range(-power, power));
      yield return null;
    }

    shakeOffset = Vector3.zero;
  }

  private void GrayOutTweenHandler(float value)
  {
    colorCorrection.saturation = value;
  }

  private void TwirlTweenHandler(float value)
  {
    twirl.angle = value;
    // The twirl switches itself off once the tween reaches its 360 end value.
    if (value >= 360f)
    {
      twirl.enabled = false;
    }
  }

  private static readonly Vector3 PositionOffset = Vector3.up * 1f;

  private void LateUpdate()
  {
    // Holds the rig still while BattleTime.time is exactly zero or blockMove is set, and
    // shakeOffset is not applied then either.
    if (BattleTime.time == 0f || blockMove)
      return;

    if (target)
      targetPos = target.position;

    float t = Time.deltaTime * zoomSpeed;

    Vector3 destinationPos = (isBirdviewMode) ? birdviewCenter : targetPos + PositionOffset;
    // The shake is added after the Lerp, so the shaken position becomes the next frame's starting
    // point and eases back once the shake stops.
    transform.position = Vector3.Lerp(transform.position, destinationPos, t) + shakeOffset;
    transform.rotation = Quaternion.Lerp(transform.rotation, angleQuaternion, t);
    // The child camera's local offset eases toward distanceVector at the same rate as the rig.
    mainCamera.transform.localPosition = Vector3.Lerp(mainCamera.transform.localPosition, distanceVector, t);
  }
}
