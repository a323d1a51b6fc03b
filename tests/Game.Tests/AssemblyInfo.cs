using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world of objects, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestRun
{
	// Each run keeps its PlayerPrefs and caches in a folder of its own.
	[ModuleInitializer]
	internal static void Init()
	{
		EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	}
}
