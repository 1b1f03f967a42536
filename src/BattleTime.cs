/*
 * Keeps a battle clock driven by a Stopwatch instead of Unity's frame time, and pauses the scene
 * by freezing components. Update must run every frame: it converts the stopwatch growth since the
 * previous call into scaled seconds, and time and deltaTime read the values it leaves behind.
 * Start resets everything and starts the stopwatch, while Sync adds a one-way offset so time can
 * jump forward. Setting isPaused to true stops the stopwatch and records each component it freezes
 * in shared lists. Setting it back to false restores those components before restarting the clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// バトル中の経過時間を管理する。
/// </summary>
public static class BattleTime
{
    /// <summary>
    /// Components on these layers are never frozen, so UI and manager objects keep running while
    /// the battle is paused.
    /// </summary>
    static int layerMask = LayerMask.GetMask("NGUI", "NGUI Overlay", "Manager");
    /// <summary>
    /// Objects on the water layer are handled specially: their MeshRenderer's bump scroll is slowed
    /// instead of a component being disabled.
    /// </summary>
    static int waterLayer = LayerMask.NameToLayer("Water");

    /// <summary>
    /// Real-time source of the clock; its running state is also what isPaused reports.
    /// </summary>
    static Stopwatch watch = new Stopwatch();

    /// <summary>
    /// Every component a freeze changed, so UnfreezeAllComponent can undo exactly those changes.
    /// </summary>
    static List<Component> freezed = new List<Component>();
    /// <summary>
    /// Original Animator speed or ParticleSystem playback speed, keyed by component and read back
    /// on unfreeze.
    /// </summary>
    static Dictionary<Component, float> freezedSpeeds = new Dictionary<Component, float>();

    static double oldTime;
    static double nowTime;
    /// <summary>
    /// Forward offset set by Sync; it stays fixed while nowTime keeps advancing, until the next
    /// Sync or Reset.
    /// </summary>
    static double syncTime;
    /// <summary>
    /// Stopwatch reading at the previous Update, so each Update adds only the new part.
    /// </summary>
    static double watchTime;

    /// <summary>
    /// バトル開始からの時間[sec]
    /// </summary>
    public static float time
    {
        // Example: nowTime 10 and syncTime 2.5 give 12.5.
        get { return (float)(nowTime + syncTime); }
    }

    /// <summary>
    /// 前回と今回の時間の差[sec]
    /// </summary>
    public static float deltaTime
    {
        // Covers only the last Update step and ignores syncTime, so a Sync jump never shows up as
        // a large delta.
        get { return isPaused ? 0.0f : (float)(nowTime - oldTime); }
    }

    /// <summary>
    /// 指定時間のwait処理
    /// </summary>
    public static IEnumerator WaitForSeconds(float sec)
    {
        // Polls battle time once per frame, so the wait stretches across pauses and ends early if
        // Sync moves time forward.
        float endTime = time + sec;
        while (time < endTime) yield return null;
    }

    /// <summary>
    /// バトル時間をリセットする
    /// </summary>
    public static void Reset()
    {
        // Stopwatch.Reset stops the watch and zeroes it, so after Reset the clock stays paused
        // until Start.
        watch.Reset();
        // Every Update step is multiplied by Time.timeScale, so it is put back to normal speed
        // here.
        Time.timeScale = 1.0f;

        double zero = 0;
        syncTime = zero;
        nowTime = zero;
        oldTime = zero;
        watchTime = zero;
    }

    /// <summary>
    /// バトル時間を開始する
    /// </summary>
    public static void Start()
    {
        // Start always begins from zero; resuming after a pause goes through isPaused instead.
        Reset();
        watch.Start();
    }

    /// <summary>
    /// バトル時間を停止する
    /// </summary>
    public static void Stop()
    {
        // Leaves components untouched, unlike pausing through isPaused, although isPaused reads
        // true afterwards.
        watch.Stop();
    }

    /// <summary>
    /// バトル時間管理システムの更新処理
    /// </summary>
    public static void Update()
    {
        // While stopped, elapsed does not grow, so after a restart the first step covers only time
        // the watch actually ran.
        if (watch.IsRunning)
        {
            oldTime = nowTime;
            // Only the time since the last update is scaled, so changing Time.timeScale mid-battle
            // applies to the frames after the change and never moves the clock back.
            var elapsed = watch.Elapsed.TotalSeconds;
            nowTime += (elapsed - watchTime) * Time.timeScale;
            watchTime = elapsed;
        }
    }

    /// <summary>
    /// Moves time forward without touching nowTime; a target behind the clock gives offset 0, so
    /// time never goes back. Example: nowTime 10 and target 12.5 give syncTime 2.5, while target 8
    /// gives 0.
    /// </summary>
    public static void Sync(double target)
    {
        syncTime = Math.Max(0, target - nowTime);
    }

    /// <summary>
    /// バトルを一時停止中かどうか
    /// </summary>
    public static bool isPaused
    {
        get { return !watch.IsRunning; }
        set
        {
            if (value)
            {
                // Pausing twice only logs an error and changes nothing.
                if (!isPaused)
                {
                    watch.Stop();
                    FreezeAllComponent();
                }
                else
                {
                    Debug.LogError("Try to pause when pausing!");
                }
            }
            else
            {
                if (isPaused)
                {
                    // Components are restored before the watch restarts.
                    UnfreezeAllComponent();
                    watch.Start();
                }
                else
                {
                    Debug.LogError("Try to unpause when not pausing!");
                }
            }
        }
    }

    public static void FreezeGameObject(GameObject root)
    {
        // Lets objects that appear during a pause be frozen as well; outside a pause it does
        // nothing, because nothing would restore them.
        if (!isPaused) return;

        // GetComponentsInChildren includes the root's own components.
        freezed.AddRange(root.GetComponentsInChildren<Component>().Where(FreezeComponent));
    }

    private static void FreezeAllComponent()
    {
        // The predicate both applies the freeze and decides which components get recorded.
        freezed.AddRange(UnityEngine.Object.FindObjectsOfType<Component>().Where(FreezeComponent));
    }

    /// <summary>
    /// Returns true only when it changed the component, which is what gets the component restored
    /// later. The order of checks matters: excluded layers come first, then water, so other
    /// components on the water layer keep running.
    /// </summary>
    private static bool FreezeComponent(Component c)
    {
        // << binds tighter than &, so this tests the object's layer bit against layerMask.
        if ((1 << c.gameObject.layer & layerMask) != 0) return false;
        else if (c is Terrain) return false;
        else if (c is NetworkView) return false;
        else if (c.gameObject.layer == waterLayer) {
            var mr = c as MeshRenderer;
            if (mr)
            {
                // Scaling the shader's _BumpDirection by 0.001 slows the water surface almost to a
                // stop instead of disabling anything.
                var dir = mr.material.GetVector("_BumpDirection");
                dir *= 0.001f;
                mr.material.SetVector("_BumpDirection", dir);
                return true;
            }
            else return false;
        }
        else if (c is MonoBehaviour && (c as MonoBehaviour).enabled)
        {
            (c as MonoBehaviour).enabled = false;
            // Only enabled behaviours are disabled and recorded, so ones that were already off
            // stay off after unpause.
            return true;
        }
        else if (c is Animator && (c as Animator).enabled)
        {
            // TryAdd keeps the first stored speed if the component is already in the map; the
            // Animator stays enabled and speed 0 halts it.
            freezedSpeeds.TryAdd(c, (c as Animator).speed);
            (c as Animator).speed = 0.0f;
            return true;
        }
        else if (c is Animation && (c as Animation).isPlaying)
        {
            (c as Animation).enabled = false;
            return true;
        }
        else if (c is ParticleSystem && (c as ParticleSystem).isPlaying)
        {
            // Same pattern as Animator: store playbackSpeed, then set it to 0.
            freezedSpeeds.TryAdd(c, (c as ParticleSystem).playbackSpeed);
            (c as ParticleSystem).playbackSpeed = 0.0f;
            return true;
        }
        else if (c is ParticleEmitter && (c as ParticleEmitter).enabled)
        {
            (c as ParticleEmitter).enabled = false;
            return true;
        }
        else if (c is TrailRenderer && (c as TrailRenderer).enabled)
        {
            (c as TrailRenderer).time *= 99;
            // Trail lifetime is multiplied by 99 so the trail does not fade while paused; for
            // example 0.5 s becomes 49.5 s, and /99 gives 0.5 back.
            return true;
        }
        else return false;
    }

    private static void UnfreezeAllComponent()
    {
        foreach (var c in freezed) {
            // Skips components destroyed during the pause, because Unity's bool conversion is
            // false for destroyed objects.
            if (!c) continue;

            // Only MeshRenderers on the water layer were recorded for water, so the cast here
            // finds one.
            if (c.gameObject.layer == waterLayer) 
            {
                var mr = c as MeshRenderer;
                var dir = mr.material.GetVector("_BumpDirection");
                dir *= 1000.0f; // 停止時に0.001倍しているので1000倍して元に戻す
                mr.material.SetVector("_BumpDirection", dir);
            }
            else if (c is MonoBehaviour) (c as MonoBehaviour).enabled = true;
            else if (c is Animator) (c as Animator).speed = freezedSpeeds[c];
            else if (c is Animation) (c as Animation).enabled = true;
            else if (c is ParticleSystem) {
                (c as ParticleSystem).playbackSpeed = freezedSpeeds[c];
            }
            else if (c is ParticleEmitter) (c as ParticleEmitter).enabled = true;
            else if (c is TrailRenderer) (c as TrailRenderer).time /= 99;
        }

        // Clearing both collections makes the next pause start from an empty state.
        freezed.Clear();
        freezedSpeeds.Clear();
    }
}
