/*
 * Runs the example program as a child process for each launch, passing a device folder and a cloud
 * folder through the environment. It then checks the output, the device's PlayerPrefs.txt and save
 * files, and the cloud folder. Run writes each string step as a command; an Action step first
 * waits until every earlier command has run, so a test can move the cloud folder away between
 * commands. xUnit makes a new instance per test, so each test gets its own cloud folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class JobTests
{
	private readonly string cloud = Directory.CreateTempSubdirectory("cloud").FullName;

	private static string NewDevice(string prefs, params string[] saves)
	{
		string device = Directory.CreateTempSubdirectory("device").FullName;
		File.WriteAllText(Path.Combine(device, "PlayerPrefs.txt"), prefs);
		// Saves come as name and content pairs, so ("WS_a.txt", "alpha", "WS_b.txt", "bravo")
		// writes two files beside the PlayerPrefs text.
		for (int i = 0; i < saves.Length; i += 2)
		{
			File.WriteAllText(Path.Combine(device, saves[i]), saves[i + 1]);
		}
		return device;
	}

	private static string Prefs(string device)
	{
		return File.ReadAllText(Path.Combine(device, "PlayerPrefs.txt"));
	}

	private static string Run(string device, string cloud, params object[] steps)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"));
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		start.Environment["PERSISTENT_DATA_PATH"] = device;
		start.Environment["PLAY_GAMES_CLOUD"] = cloud;
		using (Process process = Process.Start(start))
		{
			string output = string.Empty;
			foreach (object step in steps)
			{
				if (step is Action action)
				{
					// An unknown command is answered once the commands before it have run.
					process.StandardInput.WriteLine("#");
					string line;
					// Output up to the marker is kept. After this loop, every earlier command and
					// its 600 frames have run, so the action sees their effects.
					while ((line = process.StandardOutput.ReadLine()) != "NO SUCH COMMAND: #")
					{
						output += line + "\n";
					}
					action();
				}
				else
				{
					process.StandardInput.WriteLine(step);
				}
			}
			// Closing input ends Program's read loop, so the process exits and the rest of its
			// output can be read in full.
			process.StandardInput.Close();
			output += process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Assert.Equal(0, process.ExitCode);
			return output;
		}
	}

	[Fact]
	public void SignInAtLaunchAndNoAutomaticSignInAfterSignOutOrAFailure()
	{
		string device = JobTests.NewDevice(string.Empty);
		// With no commands only the launch frames run, and the cloud folder exists, so the stub's
		// Authenticate succeeds.
		string output = JobTests.Run(device, this.cloud);
		Assert.Contains("GET ALL DATA FINISHED", output);
		Assert.Contains("OPEN LOADING STOPPED", output);
		Assert.Contains("GOOGLESIGNEDIN=TRUE", JobTests.Prefs(device));
		JobTests.Run(device, this.cloud, "SigningOut");
		string noAccount = JobTests.NewDevice(string.Empty);
		// A cloud path that does not exist makes Authenticate fail on this fresh device.
		JobTests.Run(noAccount, this.cloud + "/missing");
		foreach (string signedOut in new string[] { device, noAccount })
		{
			Assert.Contains("GOOGLESIGNEDIN=FALSE", JobTests.Prefs(signedOut));
			Assert.Contains("GOOGLESIGNINREQUEST=FALSE", JobTests.Prefs(signedOut));
			// Whether signed out by command or failed at launch, each device must not try to sign
			// in on its next launch.
			Assert.DoesNotContain("SIGNIN: START", JobTests.Run(signedOut, this.cloud));
		}
	}

	[Fact]
	public void AchievementsAreRecordedAndOnlyMetConditionsAreReportedUnlocked()
	{
		string device = JobTests.NewDevice("SOLD=12\n");
		// A stored SOLD=12 is expected to unlock achievement_sold_10, which CommonAPI maps from
		// ACH001. The two increments on crafted_sword_3 add to 2 + 1 = 3.
		string output = JobTests.Run(device, this.cloud, "UnlockAchievements achievement_x", "IncrementAchievements achievement_crafted_sword_3 2", "IncrementAchievements achievement_crafted_sword_3 1", "showAchievementsUI");
		Assert.Contains("ACHIEVEMENT achievement_x: unlocked", output);
		Assert.Contains("ACHIEVEMENT achievement_sold_10: unlocked", output);
		Assert.Contains("ACHIEVEMENT achievement_crafted_sword_3: 3", output);
	}

	[Fact]
	public void SyncUploadsToAnEmptyCloudLoadsIntoAnEmptyDeviceAndAsksOtherwise()
	{
		// An empty cloud receives each local save as name<@@@@@>pref<@@@@@>content. WS_b's empty
		// pref and non-ASCII text go up too, as the next device shows.
		JobTests.Run(JobTests.NewDevice("WS_a=1\nWS_b=\n", "WS_a.txt", "alpha", "WS_b.txt", "b<é>@ta"), this.cloud, "SyncAllData");
		Assert.Equal("WS_a.txt<@@@@@>1<@@@@@>alpha", File.ReadAllText(Path.Combine(this.cloud, "WS_a.txt")));
		string empty = JobTests.NewDevice(string.Empty);
		JobTests.Run(empty, this.cloud, "SyncAllData");
		Assert.Equal("b<é>@ta", File.ReadAllText(Path.Combine(empty, "WS_b.txt")));
		Assert.Contains("WS_a=1", JobTests.Prefs(empty));
		string other = JobTests.NewDevice("WS_c=3\n", "WS_c.txt", "charlie");
		// When both sides hold saves, the menu is shown instead of a download.
		Assert.Contains("SHOW ICLOUD MENU", JobTests.Run(other, this.cloud, "SyncAllData"));
		Assert.False(File.Exists(Path.Combine(other, "WS_a.txt")));
	}

	[Fact]
	public void SavingDeletesCloudSavesWithNoLocalCopyAndLoadingRemovesLocalSavesWithNoCloudCopy()
	{
		File.WriteAllText(Path.Combine(this.cloud, "WS_old.txt"), "WS_old.txt<@@@@@>9<@@@@@>old");
		string output = JobTests.Run(JobTests.NewDevice("WS_new=3\n", "WS_new.txt", "new", "WS_autosave.txt", "auto"), this.cloud, "SaveData WS_autosave.txt", "SaveAllLocalData");
		Assert.DoesNotContain("OPEN LOADING START", output.Substring(output.IndexOf("CLOUDSAVE: WS_autosave.txt"), output.IndexOf("SAVE ALL DATA") - output.IndexOf("CLOUDSAVE: WS_autosave.txt")));
		Assert.True(File.Exists(Path.Combine(this.cloud, "WS_new.txt")));
		// WS_old has no local copy, so the full save removes it from the cloud.
		Assert.False(File.Exists(Path.Combine(this.cloud, "WS_old.txt")));
		string device = JobTests.NewDevice("WS_gone=5\n", "WS_gone.txt", "gone");
		// WS_gone is not in the cloud, so the full load deletes its file and pref, and WS_new,
		// uploaded above, comes down.
		JobTests.Run(device, this.cloud, "LoadAllCloudData true");
		Assert.False(File.Exists(Path.Combine(device, "WS_gone.txt")));
		Assert.DoesNotContain("WS_gone=", JobTests.Prefs(device));
		Assert.Equal("new", File.ReadAllText(Path.Combine(device, "WS_new.txt")));
	}

	[Theory]
	[InlineData(1, "unmerged")]
	[InlineData(0, "original")]
	public void AConflictingVersionWinsOnlyWhenItChangedLater(int hoursLater, string kept)
	{
		string save = Path.Combine(this.cloud, "WS_a.txt");
		File.WriteAllText(save, "original");
		File.WriteAllText(save + ".unmerged", "unmerged");
		File.SetLastWriteTime(save, new DateTime(2026, 1, 1));
		// The .unmerged file is a conflicting version. When it is an hour newer the launch keeps
		// it; with equal times it keeps the original. Either way the conflict file is gone
		// afterwards.
		File.SetLastWriteTime(save + ".unmerged", new DateTime(2026, 1, 1).AddHours(hoursLater));
		Assert.Contains("RESOLVE CONFLICT", JobTests.Run(JobTests.NewDevice(string.Empty), this.cloud));
		Assert.Equal(kept, File.ReadAllText(save));
		Assert.False(File.Exists(save + ".unmerged"));
	}

	[Theory]
	[InlineData("SYNCMODE=SAVEALL\n")]
	[InlineData("CLOUDSAVE=WS_a.txt\n")]
	public void AnInterruptedSaveIsResumedBySyncAndCleared(string interrupted)
	{
		// The cloud holds pref 0 against the local 1. The leftover mark must make the sync upload
		// the local save, then empty both marks.
		File.WriteAllText(Path.Combine(this.cloud, "WS_a.txt"), "WS_a.txt<@@@@@>0<@@@@@>stale");
		string device = JobTests.NewDevice(interrupted + "WS_a=1\n", "WS_a.txt", "local");
		JobTests.Run(device, this.cloud, "SyncAllData");
		Assert.Equal("WS_a.txt<@@@@@>1<@@@@@>local", File.ReadAllText(Path.Combine(this.cloud, "WS_a.txt")));
		Assert.Contains("SYNCMODE=\n", JobTests.Prefs(device));
		Assert.Contains("CLOUDSAVE=\n", JobTests.Prefs(device));
	}

	[Fact]
	public void APayloadThatIsNotThreePartsIsNotWrittenAndTheLoadGoesOn()
	{
		// "no markers" is one part rather than three, so it counts as a read error, while WS_b
		// still loads.
		File.WriteAllText(Path.Combine(this.cloud, "WS_a.txt"), "no markers");
		File.WriteAllText(Path.Combine(this.cloud, "WS_b.txt"), "WS_b.txt<@@@@@>7<@@@@@>bravo");
		string device = JobTests.NewDevice(string.Empty);
		Assert.Contains("READ ERROR: 1", JobTests.Run(device, this.cloud, "LoadAllCloudData true"));
		Assert.False(File.Exists(Path.Combine(device, "WS_a.txt")));
		Assert.Equal("bravo", File.ReadAllText(Path.Combine(device, "WS_b.txt")));
	}

	[Fact]
	public void OutOfReachOfTheAccountTheLoadingPanelClosesAndTheNextSyncResumesTheLoad()
	{
		string offline = this.cloud + ".off";
		// Moving the cloud folder away makes the stub's Reachable answer TimeoutError, and this
		// runs after the launch frames, before SignIn.
		Action goOffline = () => Directory.Move(this.cloud, offline);
		string device = JobTests.NewDevice("WS_a=1\n", "WS_a.txt", "alpha", "WS_b.txt", "bravo", "WS_autosave.txt", "auto");
		string output = JobTests.Run(device, this.cloud, goOffline, "SignIn");
		Directory.Move(offline, this.cloud);
		Assert.Contains("OPEN LOADING STOPPED", output.Substring(output.LastIndexOf("GET ALL DATA")));
		File.WriteAllText(Path.Combine(this.cloud, "WS_a.txt"), "WS_a.txt<@@@@@>5<@@@@@>cloud");
		// WS_autosave saves online; WS_b and the full load then run offline, and each must close
		// its loading panel. The sync back online must bring down the cloud's WS_a with pref 5.
		output = JobTests.Run(device, this.cloud, "SaveData WS_autosave.txt", goOffline, "SaveData WS_b.txt", "LoadAllCloudData true");
		Directory.Move(offline, this.cloud);
		int save = output.IndexOf("CLOUDSAVE: WS_b.txt");
		int load = output.IndexOf("LOAD ALL DATA");
		Assert.Contains("OPEN LOADING STOPPED", output.Substring(save, load - save));
		Assert.Contains("OPEN LOADING STOPPED", output.Substring(load));
		JobTests.Run(device, this.cloud, "SyncAllData");
		Assert.Equal("cloud", File.ReadAllText(Path.Combine(device, "WS_a.txt")));
	}
}
