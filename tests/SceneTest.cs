/*
 * each test clears prefs, loads a fresh scene and collects log messages, then advances frames in
 * 0.1-second steps, pausing briefly after each so answers from other threads can arrive before a
 * condition is checked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// loads the scene as the start does; the store's and the billing server's answers come on other frames or threads
public abstract class SceneTest : IDisposable
{
	/// <summary>
	/// guarded by a lock in both OnLog and Logged, since messages can be added while a test reads
	/// them.
	/// </summary>
	private readonly List<string> _logs = new List<string>();
	protected readonly Scene Scene;

	protected SceneTest()
	{
		PlayerPrefs.DeleteAll();
		// subscribing before Load captures messages logged while the scene starts.
		Application.logMessageReceived += OnLog;
		Scene = Scene.Load();
	}

	public virtual void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		PlayerLoop.UnloadAll();
	}

	protected bool Logged(string text)
	{
		lock (_logs)
		{
			return _logs.Exists(log => log.Contains(text));
		}
	}

	protected void Run(float seconds)
	{
		for (float time = 0; time < seconds; time += 0.1f)
		{
			PlayerLoop.Step(0.1f);
			// real time lets other threads progress between frames.
			Thread.Sleep(10);
		}
	}

	protected void RunUntil(Func<bool> done, float seconds = 30)
	{
		for (float time = 0; time < seconds && !done(); time += 0.1f)
		{
			Run(0.1f);
		}
		// asserting again makes a timeout fail the test.
		Assert.True(done());
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		lock (_logs)
		{
			_logs.Add(type + ": " + condition);
		}
	}
}
