using UnityEngine;
using Xunit;

/// <summary>
/// The curves the arrow's flight and the cameras follow, and the game clock of Timer.
/// </summary>
public class CoreTests
{
	[Fact]
	public void Curves_RunThroughTheirEndPointsAndClampTime()
	{
		// An arrow flies on the Bezier from its fire position to its destination.
		Bezier bezier = new Bezier(Vector3.zero, new Vector3(0f, 4f, 10f), new Vector3(0f, 0f, 20f));
		Assert.Equal(new Vector3(0f, 2f, 10f), bezier.GetPointAtTime(0.5f));
		Assert.Equal(new Vector3(0f, 0f, 20f), bezier.GetPointAtTime(3f));

		Catmull catmull = new Catmull(Vector3.zero, Vector3.one, new Vector3(2f, 2f, 2f), new Vector3(3f, 3f, 3f));
		Assert.Equal(Vector3.one, catmull.GetPointAtTime(-1f));
		Assert.Equal(new Vector3(5f, 5f, 5f), catmull.GetPointAtTime(new Vector3(5f, 5f, 5f), 1f));
	}

	[Fact]
	public void Timer_SlowMotionSlowsTheGameClockForItsRealDuration()
	{
		EngineHost.Reset();
		Timer timer = MonoSingleton<Timer>.Instance;
		bool? endedFar = null;
		System.Action<bool> onEnd = far => endedFar = far;
		EventManager.SetEndSlowTimeEvent(onEnd);
		try
		{
			EngineHost.Run(30);
			// A round starts the clock at zero (InGameManager); a second of frames is a second.
			timer.SetStartTime();
			EngineHost.Run(30);
			Assert.Equal(1f, timer.GetGameTime(), 3);

			// The last arrow's camera slows the game to 5% for 1.5 real seconds.
			timer.OnStartTimeScale(0.05f, 1.5f, true);
			EngineHost.Run(30);
			Assert.Equal(1.05f, timer.GetGameTime(), 3);
			Assert.Null(endedFar);
			Assert.True(EngineHost.RunUntil(() => endedFar != null, 16));
			Assert.True(endedFar);
			Assert.Equal(1f, Time.timeScale);
		}
		finally
		{
			EventManager.SetEndSlowTimeEvent(onEnd, false);
		}
	}

	[Fact]
	public void Timer_ClearAll_EndsASlowMotionThatIsCutShort()
	{
		EngineHost.Reset();
		MonoSingleton<Timer>.Instance.OnStartTimeScale(0.02f, 1.5f, false);
		EngineHost.Frame();
		// A match left during the last arrow's slow motion (PhasePlay, InGameManager).
		MonoSingleton<Timer>.Instance.ClearAll();
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void Timer_SlowMotionsThatOverlap_EndAtFullSpeed()
	{
		EngineHost.Reset();
		// Two arrows close to their targets: the second camera slows the game before the first ends.
		MonoSingleton<Timer>.Instance.OnStartTimeScale(0.05f, 0.2f, false);
		EngineHost.Frame();
		MonoSingleton<Timer>.Instance.OnStartTimeScale(0.02f, 0.4f, false);
		EngineHost.Run(30);
		Assert.Equal(1f, Time.timeScale);
	}
}
