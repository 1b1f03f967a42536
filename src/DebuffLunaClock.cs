/*
 * Freeze that halts every animation on the victim. It collects the victim's Animators, Animations,
 * ParticleSystems and ParticleEmitters and stops them. Each update reapplies the halt along with a
 * translucent blue overlay, so anything restarted in the meantime is stopped again. OnDestroy
 * restarts them unless battle time is paused, clears the overlay, and runs the freeze teardown.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class DebuffLunaClock : DebuffFreeze
{
    static readonly Color freezeColor = new Color(0, 0, 1, 0.3f);

    IEnumerable<Animator> animators;
    IEnumerable<Animation> animations;
    IEnumerable<ParticleSystem> particles;
    IEnumerable<ParticleEmitter> emitters;

    protected override void OnInitialize()
    {
        this.ExceptOther<DebuffLunaClock>();

        base.OnInitialize();

        onUpdate += OnUpdate;

        // The components are gathered only here, so children added to the victim later are neither
        // halted nor restarted.
        animators = victim.GetComponentsInChildren<Animator>();
        animations = victim.GetComponentsInChildren<Animation>();
        particles = victim.GetComponentsInChildren<ParticleSystem>();
        emitters = victim.GetComponentsInChildren<ParticleEmitter>();

        foreach (var a in animators)
            a.speed = 0;

        foreach (var a in animations)
            a.enabled = false;

        foreach (var p in particles)
            p.playbackSpeed = 0;

        foreach (var e in emitters)
            e.enabled = false;
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        // While battle time is paused, the collected components are left halted.
        if (!BattleTime.isPaused)
        {
            foreach (var a in animators)
                a.speed = 1;

            foreach (var a in animations)
                a.enabled = true;

            foreach (var p in particles)
                p.playbackSpeed = 1;

            foreach (var e in emitters)
                e.enabled = true;
        }

        victim.SetOverlayColor(JALDADOR.Utils.clearWhite);

        base.OnDestroy();
    }

    void OnUpdate()
    {
        victim.SetOverlayColor(freezeColor);

        foreach (var a in animators)
            a.speed = 0;

        foreach (var a in animations)
            a.enabled = false;

        foreach (var p in particles)
            p.playbackSpeed = 0;

        foreach (var e in emitters)
            e.enabled = false;
    }
}
