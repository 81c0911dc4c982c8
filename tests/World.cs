using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SQLite;
using UnityEngine;
using ZaltaZa;

/// <summary>
/// What every test shares: one data folder (the database is opened once per run), the server
/// replacement started on a free loopback port, and a clean scene, database and file cache.
/// </summary>
public static class World
{
	public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "app-tests-" + Process.GetCurrentProcess().Id);
	static string s_server;
	static readonly List<string> s_log = new List<string>();

	static World()
	{
		Directory.CreateDirectory(DataPath);
		Application.persistentDataPath = DataPath;
		Application.logMessageReceived += (text, stack, type) => { lock (s_log) s_log.Add(text); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => stopServer();
	}

	/// <summary>The server replacement's address; each test starts with a fresh one.</summary>
	public static string Server
	{
		get
		{
			if (s_server == null) startServer();
			return s_server;
		}
	}

	static Process s_process;

	static void startServer()
	{
		string root = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "App.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
		string dll = Directory.GetFiles(Path.Combine(root, "stubs/server/bin"), "Server.dll", SearchOption.AllDirectories).First();
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		ManualResetEvent ready = new ManualResetEvent(false);
		s_process = new Process { StartInfo = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " --until-stdin-closes") {
			UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true } };
		s_process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) ready.Set(); };
		s_process.ErrorDataReceived += (s, e) => { };
		s_process.Start();
		s_process.BeginOutputReadLine();
		s_process.BeginErrorReadLine();
		if (!ready.WaitOne(30000)) throw new Exception("server did not start");
		s_server = "http://127.0.0.1:" + port;
		NetworkManager.serverAddress = s_server;
	}

	static void stopServer()
	{
		if (s_process != null && !s_process.HasExited) s_process.Kill();
	}

	/// <summary>Empties the scene, the database's tables, the cached files and the log, and starts a fresh server.</summary>
	public static void Reset()
	{
		Engine.Reset();
		stopServer();
		startServer();
		DatabaseManager db = DatabaseManager.SharedManager;
		using (SQLiteConnection connection = new SQLiteConnection(Path.Combine(DataPath, "galvelio.db")))
			foreach (string table in new[] { "ServerTime", "BlogPost", "Purchase", "Exercise", "DailyExercise", "DailyFix", "BonusContent", "Comment", "User", "UserBonusContent", "UserPurchases", "UserCompletedDailyFixes", "ProgressPhoto" })
				connection.Execute("DELETE FROM " + table);
		foreach (string dir in Directory.GetDirectories(DataPath)) Directory.Delete(dir, true);
		Facebook.Unity.FB.LogOut();
		lock (s_log) s_log.Clear();
	}

	/// <summary>A clean world with the main scene built and started.</summary>
	public static MainScene Start(float seconds = 0.5f)
	{
		Reset();
		MainScene scene = MainScene.Build();
		Engine.Run(seconds);
		return scene;
	}

	public static bool Logged(string part)
	{
		lock (s_log) return s_log.Any(l => l.Contains(part));
	}

	public static List<string> Log
	{
		get { lock (s_log) return s_log.ToList(); }
	}

	/// <summary>Runs frames until the condition holds, failing the test when it does not in time.</summary>
	public static void Until(Func<bool> condition, string what, float seconds = 15f)
	{
		if (!Engine.RunUntil(condition, seconds)) throw new Exception("timed out waiting for " + what);
	}

	/// <summary>Stores a signed-in e-mail user, as a sign-in would.</summary>
	public static User SignedInUser(int tokens = 0)
	{
		User user = new User { user_id = 500, email = "stored@example.com", first_name = "Stored", last_name = "User", tokens = tokens, app_bonus_content = new List<string>(), purchased_products = new List<Purchase>() };
		DatabaseManager.SharedManager.save(user);
		return User.currentUser;
	}

	public static GameObject Current(MainScene scene)
	{
		return scene.navigation.m_currentScreenGameObject;
	}
}
