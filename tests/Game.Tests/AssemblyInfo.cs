using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

	// A program that never ran: the engine's objects go, and so do the plain singletons (Singleton<T>).
	internal static void NewWorld()
	{
		EngineHost.Reset();
		foreach (Type type in typeof(Singleton<>).Assembly.GetTypes())
		{
			if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null)
				typeof(Singleton<>).MakeGenericType(type).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
	}

	// A port of this machine that nothing listens on, for a server of the test's own.
	internal static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
