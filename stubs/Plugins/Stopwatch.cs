// Stand-in for System.Diagnostics.Stopwatch, which BattleTime uses for the battle clock: it measures
// Time.realtimeSinceStartup, which the engine stand-in advances with the frames, so the battle clock
// follows the simulated frames and never the wall clock. Declared in the global namespace, it is found
// before the types that BattleTime's using directives import.
using System;
using UnityEngine;

public sealed class Stopwatch
{
	double elapsed;
	double startedAt;

	public bool IsRunning { get; private set; }

	public TimeSpan Elapsed
	{
		get { return TimeSpan.FromSeconds(IsRunning ? elapsed + (Time.realtimeSinceStartup - startedAt) : elapsed); }
	}

	public void Start()
	{
		if (IsRunning) return;
		startedAt = Time.realtimeSinceStartup;
		IsRunning = true;
	}

	public void Stop()
	{
		if (!IsRunning) return;
		elapsed += Time.realtimeSinceStartup - startedAt;
		IsRunning = false;
	}

	public void Reset()
	{
		elapsed = 0;
		IsRunning = false;
	}
}
