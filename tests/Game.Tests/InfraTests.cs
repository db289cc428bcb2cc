using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene for the process, so tests that drive frames run one at a time.
[Collection("EngineHost")]
public class InfraTests
{
	static InfraTests()
	{
		// CallerFilePath gives this source file's path at compile time; two levels up from its
		// folder is where the Resources folder is looked for.
		string repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
		EngineHost.Setup(Path.Combine(Path.GetTempPath(), "game-infra-tests"), Path.Combine(repo, "Resources"));
	}

	static string SourceFile([CallerFilePath] string path = "")
	{
		return path;
	}

	/// <summary>
	/// The counter is a one-element array because an iterator can't take a ref parameter; each
	/// resume adds one, then yields a frame.
	/// </summary>
	static IEnumerator Count(int[] counter, int steps)
	{
		for (int i = 0; i < steps; i++)
		{
			counter[0]++;
			yield return null;
		}
	}

	[Fact]
	public void JobRunsItsCoroutineToTheEndOverFramesAndRaisesJobComplete()
	{
		int[] counter = { 0 };
		bool? killed = null;
		Job job = new Job(Count(counter, 5));
		job.jobComplete += k => killed = k;

		EngineHost.RunFrame(0.02f);
		EngineHost.RunFrame(0.02f);
		// After two frames the 5-step coroutine must still be going; the 1 to 4 range allows for
		// it starting on either frame.
		Assert.True(job.running);
		Assert.InRange(counter[0], 1, 4);

		// Up to 20 frames is far more than 5 steps need; the loop stops as soon as jobComplete has
		// fired.
		for (int i = 0; i < 20 && killed == null; i++)
			EngineHost.RunFrame(0.02f);

		Assert.Equal(5, counter[0]);
		Assert.False(job.running);
		Assert.False(killed.Value);
	}

	[Fact]
	public void JobKilledMidwayStopsAndReportsThatItWasKilled()
	{
		int[] counter = { 0 };
		bool? killed = null;
		Job job = Job.make(Count(counter, 1000));
		job.jobComplete += k => killed = k;

		// With 1000 steps the job can't end by itself here, so killed still null proves
		// jobComplete hasn't fired.
		for (int i = 0; i < 4; i++)
			EngineHost.RunFrame(0.02f);
		Assert.True(counter[0] > 0);
		Assert.Null(killed);

		job.kill();
		int atKill = counter[0];
		for (int i = 0; i < 5; i++)
			EngineHost.RunFrame(0.02f);

		// No step runs after kill, and jobComplete reports true for a killed job.
		Assert.Equal(atKill, counter[0]);
		Assert.False(job.running);
		Assert.True(killed.Value);
	}

	[Fact]
	public void ProtocolCipherDecryptGivesBackWhatEncryptMade()
	{
		ProtocolCipher cipher = ProtocolCipher.get;
		// The cipher finishes initializing over frames; without waiting, Encrypt could run before
		// it is ready.
		for (int i = 0; i < 20 && !ProtocolCipher.initialized; i++)
			EngineHost.RunFrame(0.02f);
		Assert.True(ProtocolCipher.initialized);

		const string text = "{\"user_id\":\"player-1\",\"actions\":[1,2,3]}";
		byte[] encrypted = null;
		cipher.Encrypt(text, c => encrypted = c);
		Assert.NotNull(encrypted);
		Assert.NotEqual(Encoding.UTF8.GetBytes(text), encrypted);

		string decrypted = null;
		cipher.Decrypt(encrypted, (string s) => decrypted = s);
		Assert.Equal(text, decrypted);
	}
}
