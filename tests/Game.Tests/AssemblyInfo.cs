using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandInServer;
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

	// A server of the test's own on free ports, keeping its players in the folder's "server".
	internal static GameServer StartServer(string folder)
	{
		var server = new GameServer(FreePort(), FreePort(), FreePort(), Path.Combine(folder, "server"));
		server.Start();
		return server;
	}

	// The end of a world booted against a server of the test's own: the engine's objects and the
	// host's scenes go, the engine's settings come back, the server stops and its folder goes.
	internal static void EndWorld(GameServer server, string folder, string dataPath)
	{
		EngineHost.Reset();
		HostScenes.Unregister();
		EngineHost.RewriteUrl = null;
		EngineHost.RealTime = false;
		EngineHost.DataPath = dataPath;
		server.Stop();
		Directory.Delete(folder, true);
	}
}
