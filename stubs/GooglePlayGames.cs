// Stand-in for the Google Play Games plugin for Unity: sign-in, achievements and saved games kept
// in the folder that the setting PLAY_GAMES_CLOUD names, which stands for the player's Google
// account (one file a saved game, achievements in its achievements/ folder). Every callback runs
// on a later frame, as the plugin hands its results back on the game's thread.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform instance;
		private PlayGamesClientConfiguration configuration;
		private PlayGamesLocalUser user = new PlayGamesLocalUser();
		private SavedGameClient savedGameClient = new SavedGameClient();

		internal static string Account
		{
			get
			{
				return Environment.GetEnvironmentVariable("PLAY_GAMES_CLOUD");
			}
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				// Gives null until InitializeInstance has run, whereas the real plugin builds an
				// instance with the default configuration on first access.
				return PlayGamesPlatform.instance;
			}
		}

		public ILocalUser localUser
		{
			get
			{
				return this.user;
			}
		}

		public ISavedGameClient SavedGame
		{
			get
			{
				return this.configuration.savedGames ? this.savedGameClient : null;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			PlayGamesPlatform.instance = new PlayGamesPlatform();
			PlayGamesPlatform.instance.configuration = configuration;
		}

		public static void Activate()
		{
			Social.Active = PlayGamesPlatform.instance;
		}

		public void SignOut()
		{
			this.user.authenticated = false;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			this.RecordAchievement(achievementID, (string held) => (progress >= 100.0) ? "unlocked" : held, callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			// Steps add up without limit and never unlock, since this stub knows no step total;
			// the real service unlocks an incremental achievement once its steps reach the total.
			this.RecordAchievement(achievementID, (string held) => (held == "unlocked") ? held : (int.Parse(held) + steps).ToString(), callback);
		}

		private void RecordAchievement(string achievementID, Func<string, string> change, Action<bool> callback)
		{
			bool signedIn = this.user.authenticated;
			if (signedIn)
			{
				string path = Path.Combine(Directory.CreateDirectory(Path.Combine(PlayGamesPlatform.Account, "achievements")).FullName, achievementID);
				File.WriteAllText(path, change(File.Exists(path) ? File.ReadAllText(path) : "0"));
			}
			PlayGamesCallbacks.Post(delegate
			{
				callback(signedIn);
			});
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("PLAY GAMES ACHIEVEMENTS");
			foreach (string path in Directory.GetFiles(Directory.CreateDirectory(Path.Combine(PlayGamesPlatform.Account, "achievements")).FullName))
			{
				Debug.Log("ACHIEVEMENT " + Path.GetFileName(path) + ": " + File.ReadAllText(path));
			}
		}
	}

	internal class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; set; }

		public void Authenticate(Action<bool> callback)
		{
			bool success = Directory.Exists(PlayGamesPlatform.Account);
			PlayGamesCallbacks.Post(delegate
			{
				this.authenticated = success;
				callback(success);
			});
		}
	}

	/// <summary>
	/// The hidden behaviour whose Update runs, on the next frame, the callbacks queued before it.
	/// </summary>
	internal class PlayGamesCallbacks : MonoBehaviour
	{
		private static List<Action> queue = new List<Action>();
		private static PlayGamesCallbacks runner;

		internal static void Post(Action action)
		{
			if (PlayGamesCallbacks.runner == null)
			{
				PlayGamesCallbacks.runner = new GameObject("PlayGamesCallbacks").AddComponent<PlayGamesCallbacks>();
			}
			PlayGamesCallbacks.queue.Add(action);
		}

		private void Update()
		{
			Action[] actions = PlayGamesCallbacks.queue.ToArray();
			PlayGamesCallbacks.queue.Clear();
			foreach (Action action in actions)
			{
				action();
			}
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork
	}

	public class PlayGamesClientConfiguration
	{
		internal bool savedGames;

		public class Builder
		{
			private PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();

			public Builder EnableSavedGames()
			{
				this.configuration.savedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return this.configuration;
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success,
		TimeoutError,
		BadInputError
	}

	public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

	public interface IConflictResolver
	{
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }

		bool IsOpen { get; }

		DateTime LastModifiedTimestamp { get; }
	}

	public interface ISavedGameClient
	{
		void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

		void Delete(ISavedGameMetadata metadata);
	}

	public struct SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate();
			}
		}
	}

	/// <summary>
	/// A saved game's file in the account folder, as it stood when this was made. The time keeps
	/// whole milliseconds, as the service hands it on.
	/// </summary>
	internal class SavedGameMetadata : ISavedGameMetadata
	{
		public SavedGameMetadata(string filename, string path, bool isOpen)
		{
			DateTime time = File.GetLastWriteTime(path);
			this.Filename = filename;
			this.IsOpen = isOpen;
			this.LastModifiedTimestamp = time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMillisecond));
		}

		public string Filename { get; private set; }

		public bool IsOpen { get; private set; }

		public DateTime LastModifiedTimestamp { get; private set; }
	}

	internal class SavedGameClient : ISavedGameClient
	{
		private static string PathOf(string filename)
		{
			return Path.Combine(GooglePlayGames.PlayGamesPlatform.Account, filename);
		}

		private static void Answer<T>(SavedGameRequestStatus status, T result, Action<SavedGameRequestStatus, T> callback)
		{
			GooglePlayGames.PlayGamesCallbacks.Post(delegate
			{
				callback(status, result);
			});
		}

		/// <summary>
		/// An account folder that is gone stands for a service that can't be reached.
		/// </summary>
		private static bool Reachable<T>(Action<SavedGameRequestStatus, T> callback)
		{
			if (Directory.Exists(GooglePlayGames.PlayGamesPlatform.Account))
			{
				return true;
			}
			SavedGameClient.Answer(SavedGameRequestStatus.TimeoutError, default(T), callback);
			return false;
		}

		private static void WhenOpen<T>(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, T> callback, Func<string, T> work)
		{
			if (!SavedGameClient.Reachable(callback))
			{
				return;
			}
			if (metadata.IsOpen)
			{
				SavedGameClient.Answer(SavedGameRequestStatus.Success, work(SavedGameClient.PathOf(metadata.Filename)), callback);
			}
			else
			{
				SavedGameClient.Answer(SavedGameRequestStatus.BadInputError, default(T), callback);
			}
		}

		private static byte[] DataOf(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			return (data.Length > 0) ? data : null;
		}

		public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
		{
			if (!SavedGameClient.Reachable(callback))
			{
				return;
			}
			string[] files = Directory.GetFiles(GooglePlayGames.PlayGamesPlatform.Account);
			Array.Sort(files, StringComparer.Ordinal);
			List<ISavedGameMetadata> list = new List<ISavedGameMetadata>();
			foreach (string file in files)
			{
				if (!file.EndsWith(".unmerged"))
				{
					list.Add(new SavedGameMetadata(Path.GetFileName(file), file, false));
				}
			}
			SavedGameClient.Answer(SavedGameRequestStatus.Success, list, callback);
		}

		public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			if (!SavedGameClient.Reachable(completedCallback))
			{
				return;
			}
			string path = SavedGameClient.PathOf(filename);
			if (!File.Exists(path))
			{
				File.WriteAllBytes(path, new byte[0]);
			}
			if (!File.Exists(path + ".unmerged"))
			{
				SavedGameClient.Answer(SavedGameRequestStatus.Success, (ISavedGameMetadata)new SavedGameMetadata(filename, path, true), completedCallback);
				return;
			}
			ConflictResolver resolver = new ConflictResolver();
			resolver.path = path;
			resolver.unmerged = new SavedGameMetadata(filename, path + ".unmerged", true);
			resolver.completedCallback = completedCallback;
			GooglePlayGames.PlayGamesCallbacks.Post(delegate
			{
				conflictCallback(resolver, new SavedGameMetadata(filename, path, true), SavedGameClient.DataOf(path), resolver.unmerged, SavedGameClient.DataOf(path + ".unmerged"));
			});
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			SavedGameClient.WhenOpen(metadata, completedCallback, File.ReadAllBytes);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameClient.WhenOpen(metadata, callback, delegate(string path)
			{
				// A save changed by another commit since it was opened keeps the new bytes as a
				// conflicting version, for the next open to resolve.
				string target = (new SavedGameMetadata(metadata.Filename, path, false).LastModifiedTimestamp == metadata.LastModifiedTimestamp) ? path : (path + ".unmerged");
				File.WriteAllBytes(target, updatedBinaryData);
				return (ISavedGameMetadata)new SavedGameMetadata(metadata.Filename, target, false);
			});
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			if (metadata.IsOpen)
			{
				File.Delete(SavedGameClient.PathOf(metadata.Filename));
			}
		}
	}

	internal class ConflictResolver : IConflictResolver
	{
		internal string path;
		internal ISavedGameMetadata unmerged;
		internal Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback;

		public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
		{
			if (chosenMetadata == this.unmerged)
			{
				File.Move(this.path + ".unmerged", this.path, true);
			}
			else
			{
				File.Delete(this.path + ".unmerged");
			}
			GooglePlayGames.PlayGamesCallbacks.Post(delegate
			{
				this.completedCallback(SavedGameRequestStatus.Success, new SavedGameMetadata(chosenMetadata.Filename, this.path, true));
			});
		}
	}
}
