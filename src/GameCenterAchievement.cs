/*
 * Keeps Google Play Games saved-game slots in step with the local "WS_*.txt" files under the
 * internal path, and reports achievements. Start activates the platform and signs in; sign-in
 * fetches all slot metadata into the static usedDataList, and SyncAllData then compares the newest
 * cloud time with the "UPDATELOCAL" pref to upload everything, download everything, resume an
 * unfinished job or show a choice menu. Uploads and downloads run as chains over saveDataList or
 * loadDataList, one file per request, each callback starting the next. Closing the loading panel
 * starts a background open chain over openDataList, and a save or load requested meanwhile is
 * parked in saveDelayed or loadDelayed until the current open finishes. The "SYNCMODE" and
 * "CLOUDSAVE" prefs outlive a restart so that the next sync resumes an unfinished chain.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class GameCenterAchievement : MonoBehaviour
{
	/// <summary>
	/// Static, so the fetched slot metadata is kept for the rest of the session and shared by every
	/// instance; a non-empty list makes GetAllData skip the fetch. Entries are swapped for the
	/// metadata returned by opens and saves, and the list is cleared on sign-out.
	/// </summary>
	private static List<ISavedGameMetadata> usedDataList = new List<ISavedGameMetadata>();
	/// <summary>
	/// Work queues: the head of each list is the file whose request is in flight, and each success
	/// callback removes the head before starting the next.
	/// </summary>
	private List<string> saveDataList = new List<string>();
	private List<string> loadDataList = new List<string>();
	private List<string> deleteDataList = new List<string>();
	private List<string> openDataList = new List<string>();
	private Game game;
	private ShopMenuController shopMenuController;
	private CommonScreenObject commonScreenObject;
	private UIButton googlePlayButton;
	private UIButton googlePlayButtonLogout;
	private int openDataCount;
	/// <summary>
	/// Counts consecutive failures for whichever save or load chain is running; it is reset by each
	/// successful read or commit.
	/// </summary>
	private int failedRequests;
	/// <summary>
	/// Set once the slot fetch has succeeded; SyncAllData waits for it, through syncDelayed.
	/// </summary>
	private bool openStarted;
	private bool syncDelayed;
	private bool saveDelayed;
	private bool loadDelayed;
	/// <summary>
	/// Newest LastModifiedTimestamp over all slots with milliseconds removed, worked out in
	/// SyncAllData and written as "UPDATELOCAL" when a load-all starts.
	/// </summary>
	private DateTime cloudTimestamp;
	private ISavedGameMetadata cloudDir;
	/// <summary>
	/// Non-null exactly while the loading panel is shown; the Start and Stop methods use it as
	/// their guard.
	/// </summary>
	private Coroutine loadingRoutine;

	private void Awake()
	{
		// Both objects are looked up by name and must already exist when this component wakes.
		this.game = GameObject.Find("Game").GetComponent<Game>();
		this.commonScreenObject = GameObject.Find("CommonScreenObject").GetComponent<CommonScreenObject>();
	}

	private void Start()
	{
		Debug.Log("GCA START");
		// Saved games must be enabled in the configuration before Activate, or the SavedGame
		// client used below is not available.
		PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
		PlayGamesPlatform.InitializeInstance(configuration);
		PlayGamesPlatform.Activate();
		Debug.Log("GOOGLESIGNINREQUEST: " + PlayerPrefs.GetString("GOOGLESIGNINREQUEST", "TRUE"));
		// A missing pref counts as "TRUE", so the first launch signs in; a failed sign-in or a
		// sign-out stores "FALSE" and stops automatic sign-in on later launches.
		if (PlayerPrefs.GetString("GOOGLESIGNINREQUEST", "TRUE") == "TRUE")
		{
			this.SignIn(false);
		}
	}

	public void SignIn(bool restart = false)
	{
		Debug.Log("SIGNIN: START " + Social.localUser.authenticated);
		// The panel is shown before authenticating; on success GetAllData or its fetch callback
		// closes it, and on failure it is closed below.
		this.StartOpenLoading();
		if (!Social.localUser.authenticated)
		{
			Social.localUser.Authenticate(delegate(bool success)
			{
				Debug.Log("SIGNIN: AUTH " + success);
				if (success)
				{
					CommonAPI.debug("SUCCESSFULLY SIGNED IN");
					PlayerPrefs.SetString("GOOGLESIGNEDIN", "TRUE");
					PlayerPrefs.SetString("GOOGLESIGNINREQUEST", "TRUE");
					this.GetAllData();
					if (restart)
					{
						// GetAllData's fetch is asynchronous, so this sync normally finds
						// openStarted false and only sets syncDelayed; ProcessGetAllData runs it
						// once the fetch ends. If the metadata was already cached, GetAllData sets
						// openStarted at once and the sync runs now.
						this.SyncAllData();
					}
				}
				else
				{
					CommonAPI.debug("UNSUCCESSFUL");
					PlayerPrefs.SetString("GOOGLESIGNEDIN", "FALSE");
					PlayerPrefs.SetString("GOOGLESIGNINREQUEST", "FALSE");
					this.StopOpenLoading();
				}
			});
		}
		else
		{
			this.GetAllData();
		}
	}

	public void SigningOut()
	{
		CommonAPI.debug("Calling signing out");
		if (Social.localUser.authenticated)
		{
			// Clearing the cached metadata forces a fresh fetch after the next sign-in.
			PlayGamesPlatform.Instance.SignOut();
			GameCenterAchievement.usedDataList.Clear();
			PlayerPrefs.SetString("GOOGLESIGNEDIN", "FALSE");
			PlayerPrefs.SetString("GOOGLESIGNINREQUEST", "FALSE");
		}
	}

	public void UnlockAchievements(string id)
	{
		// A progress of 100 marks the achievement as fully unlocked; the outcome is only logged.
		Social.ReportProgress(id, 100.0, delegate(bool success)
		{
			CommonAPI.debug("Unlocking Achievement");
		});
	}

	public void IncrementAchievements(string id, int stepsToIncrement)
	{
		PlayGamesPlatform.Instance.IncrementAchievement(id, stepsToIncrement, delegate
		{
		});
	}

	public void showAchievementsUI()
	{
		if (Social.localUser.authenticated)
		{
			CommonAPI.debug("ACHIEVEMENTSUI");
			this.checkAchievementStatus();
			Social.ShowAchievementsUI();
		}
	}

	public void checkAchievementStatus()
	{
		Debug.Log("CHECKING ACHIEVEMENTS");
		// The shop controller is looked up lazily; if it is not in the scene, nothing is checked
		// or reported.
		if (this.shopMenuController == null)
		{
			GameObject gameObject = GameObject.Find("ShopMenuController");
			if (gameObject == null)
			{
				return;
			}
			this.shopMenuController = gameObject.GetComponent<ShopMenuController>();
		}
		foreach (Achievement achievement in this.game.getGameData().getAchievementList())
		{
			CommonAPI.debug("ACHIEVEMENTS: " + achievement.getAchivementRefID());
			// Every achievement whose condition currently holds is reported again on each call,
			// whether or not it was unlocked before.
			if (this.shopMenuController.checkUnlockCondition(achievement.getSuccessCondition(), achievement.getReqCount(), achievement.getCheckString(), achievement.getCheckNum(), 0))
			{
				CommonAPI.debug("completed");
				CommonAPI.debug("String check: " + achievement.getSteamID());
				this.UnlockAchievements(CommonAPI.convertAchievementRefIdToAndroidID(achievement.getAchivementRefID()));
			}
		}
	}

	public void GetAllData()
	{
		Debug.Log("GET ALL DATA");
		if (!Social.localUser.authenticated)
		{
			return;
		}
		// A non-empty list is taken as already fetched. StopOpenLoading runs before openStarted is
		// set, and it also starts OpenAllData if the panel was showing.
		if (GameCenterAchievement.usedDataList.Count > 0)
		{
			Debug.Log("ALL DATA ALREADY OBTAINED");
			this.StopOpenLoading();
			this.openStarted = true;
			return;
		}
		this.openStarted = false;
		((PlayGamesPlatform)Social.Active).SavedGame.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, this.ProcessGetAllData);
	}

	/// <summary>
	/// Fetch callback. Results are appended to usedDataList, which GetAllData only fetches into
	/// while it is empty.
	/// </summary>
	private void ProcessGetAllData(SavedGameRequestStatus status, List<ISavedGameMetadata> dataList)
	{
		// On failure the panel closes and openStarted stays false, so a delayed sync waits for the
		// next successful fetch.
		if (status != SavedGameRequestStatus.Success)
		{
			Debug.Log("GET ALL DATA ERROR: " + status);
			this.StopOpenLoading();
			return;
		}
		Debug.Log("GET ALL DATA FINISHED");
		this.openStarted = true;
		this.openDataCount = dataList.Count;
		for (int i = 0; i < dataList.Count; i++)
		{
			GameCenterAchievement.usedDataList.Add(dataList[i]);
		}
		// Closing the panel starts OpenAllData, which fills openDataList; the SyncAllData below
		// may therefore find an open chain running and park its save or load in saveDelayed or
		// loadDelayed.
		this.StopOpenLoading();
		if (this.syncDelayed)
		{
			this.syncDelayed = false;
			this.SyncAllData();
		}
	}

	/// <summary>
	/// Queues every slot not yet opened, putting ones whose local copy is outdated at the front,
	/// and opens only the head; ProcessOpenData carries the chain on.
	/// </summary>
	public void OpenAllData()
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}
		Debug.Log("OPEN ALL DATA");
		this.openDataList.Clear();
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			Debug.Log("OPEN DATA " + GameCenterAchievement.usedDataList[i].Filename + ": " + GameCenterAchievement.usedDataList[i].IsOpen);
			if (!GameCenterAchievement.usedDataList[i].IsOpen)
			{
				if (this.DataOutdated(GameCenterAchievement.usedDataList[i]))
				{
					this.openDataList.Insert(0, GameCenterAchievement.usedDataList[i].Filename);
				}
				else
				{
					this.openDataList.Add(GameCenterAchievement.usedDataList[i].Filename);
				}
			}
		}
		if (this.openDataList.Count > 0)
		{
			this.OpenData(this.openDataList[0]);
		}
		else
		{
			Debug.Log("NOTHING TO OPEN");
		}
	}

	private void OpenData(string file)
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}
		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(file, DataSource.ReadCacheOrNetwork, true, this.ResolveConflict, this.ProcessOpenData);
	}

	private void ProcessOpenData(SavedGameRequestStatus status, ISavedGameMetadata data)
	{
		// A file that fails to open stays closed, and the chain goes on without it.
		if (status != SavedGameRequestStatus.Success)
		{
			Debug.Log("OPEN DATA ERROR: " + status);
		}
		else
		{
			Debug.Log("OPEN DATA DEBUG " + data.Filename + ": " + data.IsOpen);
			for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
			{
				if (GameCenterAchievement.usedDataList[i].Filename == data.Filename)
				{
					// The opened metadata replaces the fetched entry of the same name and moves to
					// the front of the list.
					GameCenterAchievement.usedDataList.RemoveAt(i);
					break;
				}
			}
			GameCenterAchievement.usedDataList.Insert(0, data);
		}
		if (this.openDataList.Count > 0)
		{
			this.openDataList.RemoveAt(0);
			// The chain goes on only while nothing is parked; a parked save wins over a parked
			// load, and the rest of the open queue is dropped. Because the head was removed first,
			// the last open of a chain still hands off to a parked job.
			if (!this.saveDelayed && !this.loadDelayed && this.openDataList.Count > 0)
			{
				this.OpenData(this.openDataList[0]);
			}
			else if (this.saveDelayed)
			{
				Debug.Log("OPEN INTERRUPTED FOR SAVE");
				this.openDataList.Clear();
				this.saveDelayed = false;
				this.SaveAllLocalData();
			}
			else if (this.loadDelayed)
			{
				Debug.Log("OPEN INTERRUPTED FOR LOAD");
				this.openDataList.Clear();
				this.loadDelayed = false;
				this.LoadAllCloudData(false);
			}
			else if (this.openDataList.Count <= 0)
			{
				Debug.Log("OPEN COMPLETE");
			}
		}
	}

	/// <summary>
	/// Keeps whichever side has data; if both have it, the later modification time wins, and a tie
	/// keeps the original. For example, original at 10:00 and unmerged at 10:05, both with data,
	/// gives unmerged.
	/// </summary>
	private void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
	{
		Debug.Log("RESOLVE CONFLICT: " + original.Filename + " - " + unmerged.Filename);
		Debug.Log("RESOLVE CONFLICT TIME: " + original.LastModifiedTimestamp + " - " + unmerged.LastModifiedTimestamp);
		if (originalData == null)
		{
			resolver.ChooseMetadata(unmerged);
		}
		else if (unmergedData == null)
		{
			resolver.ChooseMetadata(original);
		}
		else if (unmerged.LastModifiedTimestamp > original.LastModifiedTimestamp)
		{
			resolver.ChooseMetadata(unmerged);
		}
		else
		{
			resolver.ChooseMetadata(original);
		}
	}

	public void DeleteUnusedData(bool deleteAll = false)
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}
		// Returns unless SaveAllLocalData queued names, so deleteAll has an effect only when there
		// is at least one queued deletion.
		if (this.deleteDataList.Count <= 0)
		{
			return;
		}
		Debug.Log("DELETE UNUSED DATA");
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			if (this.deleteDataList.Contains(GameCenterAchievement.usedDataList[i].Filename) || deleteAll)
			{
				Debug.Log("DELETE DATA: " + GameCenterAchievement.usedDataList[i].Filename);
				// Opened metadata can be deleted directly; an unopened slot is opened first and
				// DeleteData deletes it in the callback.
				if (GameCenterAchievement.usedDataList[i].IsOpen)
				{
					((PlayGamesPlatform)Social.Active).SavedGame.Delete(GameCenterAchievement.usedDataList[i]);
				}
				else
				{
					((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(GameCenterAchievement.usedDataList[i].Filename, DataSource.ReadCacheOrNetwork, true, this.ResolveConflict, this.DeleteData);
				}
				// The entry leaves usedDataList before the cloud delete completes; the i-- keeps
				// the loop on the element that shifted into this index.
				GameCenterAchievement.usedDataList.RemoveAt(i);
				i--;
			}
		}
		this.deleteDataList.Clear();
		for (int j = 0; j < GameCenterAchievement.usedDataList.Count; j++)
		{
			Debug.Log("OPENDATALIST AT DELETE: " + GameCenterAchievement.usedDataList[j].Filename);
		}
	}

	public void DeleteData(SavedGameRequestStatus status, ISavedGameMetadata gameData)
	{
		// On failure only a log line is written; the entry is already gone from usedDataList, so
		// the slot is not retried.
		if (status != SavedGameRequestStatus.Success)
		{
			Debug.Log("CLOUD DELETE ERROR: " + status);
			return;
		}
		((PlayGamesPlatform)Social.Active).SavedGame.Delete(gameData);
	}

	/// <summary>
	/// Deletes each local "WS_*.txt" file that has no cloud slot of the same name, together with
	/// its file prefs key and its "Timestamp" pref.
	/// </summary>
	private void DeleteUnusedLocalData()
	{
		foreach (string path in Directory.GetFiles(CommonAPI.GetInternalPath()))
		{
			// The name is taken after the last '/', so paths with other separators give the whole
			// path here.
			string[] pathParts = path.Split('/');
			string fileName = pathParts[pathParts.Length - 1];
			if (fileName.StartsWith("WS_") && fileName.EndsWith(".txt") && !this.CloudDataUsed(fileName))
			{
				File.Delete(CommonAPI.GetInternalPath() + "/" + fileName);
				string filePrefsKey = CommonAPI.GetFilePrefsKey(fileName);
				Debug.Log("DELETELOCAL: " + filePrefsKey);
				PlayerPrefs.DeleteKey(filePrefsKey);
				PlayerPrefs.DeleteKey(fileName + "Timestamp");
			}
		}
	}

	private bool CloudDataUsed(string fileName)
	{
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			if (GameCenterAchievement.usedDataList[i].Filename == fileName)
			{
				return true;
			}
		}
		return false;
	}

	private bool DataOutdated(ISavedGameMetadata data)
	{
		DateTime cloudTime = data.LastModifiedTimestamp;
		cloudTime = cloudTime.AddMilliseconds(-data.LastModifiedTimestamp.Millisecond);
		DateTime localTime;
		bool outdated;
		if (!DateTime.TryParse(PlayerPrefs.GetString(data.Filename + "Timestamp", string.Empty), out localTime))
		{
			outdated = true;
		}
		else
		{
			outdated = cloudTime != localTime && cloudTime.AddSeconds(1.0) != localTime;
		}
		Debug.Log("LOCAL DATA " + data.Filename + " OUTDATED: " + outdated);
		return outdated;
	}

	public void SyncAllData()
	{
		Debug.Log("SYNC LOGGED IN: " + Social.localUser.authenticated);
		if (!Social.localUser.authenticated)
		{
			return;
		}
		Debug.Log("SYNC ALL DATA");
		// Until the fetch succeeds the request is only remembered; ProcessGetAllData or
		// OnSaveComplete runs it later.
		if (!this.openStarted)
		{
			Debug.Log("SYNC: NOT ALL OPENED");
			this.syncDelayed = true;
			return;
		}
		DateTime localTimestamp;
		bool localSynced = DateTime.TryParse(PlayerPrefs.GetString("UPDATELOCAL", string.Empty), out localTimestamp);
		bool cloudHasData = GameCenterAchievement.usedDataList.Count > 0;
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			Debug.Log("SYNC DATA: " + GameCenterAchievement.usedDataList[i].Filename + " - (" + GameCenterAchievement.usedDataList[i].LastModifiedTimestamp + ")");
			// The i == 0 test drops any value left from an earlier sync. With an empty list the
			// previous value is kept, but cloudHasData is then false and it is not used below.
			if (i == 0 || GameCenterAchievement.usedDataList[i].LastModifiedTimestamp > this.cloudTimestamp)
			{
				this.cloudTimestamp = GameCenterAchievement.usedDataList[i].LastModifiedTimestamp;
			}
		}
		this.cloudTimestamp = this.cloudTimestamp.AddMilliseconds(-this.cloudTimestamp.Millisecond);
		Debug.Log("LOCAL TIMESTAMP " + localSynced + ": " + localTimestamp.ToString() + "-" + localTimestamp.Millisecond);
		Debug.Log("CLOUD TIMESTAMP " + cloudHasData + ": " + this.cloudTimestamp.ToString() + "-" + this.cloudTimestamp.Millisecond);
		Debug.Log("TIMESTAMP EQUAL: " + (this.cloudTimestamp == localTimestamp || this.cloudTimestamp.AddSeconds(1.0) == localTimestamp));
		// Order matters: an unfinished upload chain, then an unfinished download chain, then a
		// single interrupted save, and only then a fresh comparison.
		if (PlayerPrefs.GetString("SYNCMODE") == "SAVEALL")
		{
			Debug.Log("SAVE ALL WAS INTERRUPTED");
			this.SaveAllLocalData();
		}
		else if (PlayerPrefs.GetString("SYNCMODE") == "LOADALL")
		{
			Debug.Log("LOAD ALL WAS INTERRUPTED");
			// A resumed download reloads every slot, outdated or not, because it is unknown which
			// files were already written.
			this.LoadAllCloudData(true);
		}
		else if (this.ResumeInterruptedSave())
		{
			this.StartOpenLoading();
			// syncDelayed makes OnSaveComplete run this method again after the resumed save, when
			// CLOUDSAVE is clear.
			this.syncDelayed = true;
		}
		else
		{
			if (!cloudHasData)
			{
				this.SaveAllLocalData();
				return;
			}
			if (cloudHasData && localSynced)
			{
				// Both sides have a time, so with the same one-second tolerance as DataOutdated,
				// any difference is left to the player through the menu.
				if (this.cloudTimestamp != localTimestamp && this.cloudTimestamp.AddSeconds(1.0) != localTimestamp)
				{
					GameObject.Find("ViewController").GetComponent<ViewController>().showICloudMenu(false);
				}
				return;
			}
			if (cloudHasData && !localSynced)
			{
				// Cloud data exists but this device never synced: an empty local store is filled
				// from the cloud, otherwise the player chooses.
				if (CommonAPI.LocalEmpty())
				{
					this.LoadAllCloudData(false);
				}
				else
				{
					GameObject.Find("ViewController").GetComponent<ViewController>().showICloudMenu(false);
				}
			}
		}
	}

	public void LoadAllCloudData(bool ignoreOutdated = false)
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}
		Debug.Log("LOAD ALL DATA");
		// Local files without a matching cloud slot are deleted before the download decides
		// anything, even if the download is then parked.
		this.DeleteUnusedLocalData();
		if (this.openDataList.Count > 0)
		{
			Debug.Log("LOAD ALL INTERRUPTED FOR OPEN");
			this.StartOpenLoading();
			this.loadDelayed = true;
		}
		else
		{
			this.loadDataList.Clear();
			if (GameCenterAchievement.usedDataList.Count == 0)
			{
				Debug.Log("NO DATA TO LOAD");
			}
			else
			{
				Debug.Log("LOAD ALL DATA START");
				for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
				{
					// Only slots whose local copy is outdated are queued, unless ignoreOutdated is
					// set.
					if (this.DataOutdated(GameCenterAchievement.usedDataList[i]) || ignoreOutdated)
					{
						this.loadDataList.Add(GameCenterAchievement.usedDataList[i].Filename);
					}
				}
				if (this.loadDataList.Count > 0)
				{
					this.StartOpenLoading();
					Debug.Log("BEGIN LOAD ALL: " + this.loadDataList.Count);
					// Persisted so that an interrupted download restarts through SyncAllData;
					// OnLoadComplete clears it when the queue empties.
					PlayerPrefs.SetString("SYNCMODE", "LOADALL");
					this.LoadData(this.loadDataList[0]);
				}
				else
				{
					this.StopOpenLoading();
				}
				// "UPDATELOCAL" is written as soon as the chain starts, from the cloudTimestamp
				// last worked out by SyncAllData.
				PlayerPrefs.SetString("UPDATELOCAL", this.cloudTimestamp.ToString());
			}
		}
	}

	/// <summary>
	/// Finds the slot by name: an opened slot goes straight to LoadFromCloud, an unopened one is
	/// opened first with LoadFromCloud as the callback. For a name not in usedDataList nothing
	/// happens.
	/// </summary>
	public void LoadData(string fileName)
	{
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			if (GameCenterAchievement.usedDataList[i].Filename == fileName)
			{
				if (GameCenterAchievement.usedDataList[i].IsOpen)
				{
					Debug.Log("LOAD DATA ALREADY OPENED: " + GameCenterAchievement.usedDataList[i].Filename);
					this.LoadFromCloud(SavedGameRequestStatus.Success, GameCenterAchievement.usedDataList[i]);
				}
				else
				{
					Debug.Log("LOAD DATA NOT OPENED: " + GameCenterAchievement.usedDataList[i].Filename);
					((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(GameCenterAchievement.usedDataList[i].Filename, DataSource.ReadCacheOrNetwork, true, this.ResolveConflict, this.LoadFromCloud);
				}
				// The slot's cloud time is recorded as the local timestamp before the read has
				// finished.
				PlayerPrefs.SetString(GameCenterAchievement.usedDataList[i].Filename + "Timestamp", GameCenterAchievement.usedDataList[i].LastModifiedTimestamp.ToString());
				break;
			}
		}
	}

	/// <summary>
	/// Open callback for a load. On success an unopened entry is replaced by the opened metadata at
	/// the front of the list, then the bytes are read into OnLoadComplete.
	/// </summary>
	public void LoadFromCloud(SavedGameRequestStatus status, ISavedGameMetadata file)
	{
		if (status != SavedGameRequestStatus.Success)
		{
			Debug.Log("LOAD DATA ERROR: " + status);
			// On failure the same head of loadDataList is tried again, a few times at most.
			if (this.RetryRequest(this.loadDataList))
			{
				this.LoadData(this.loadDataList[0]);
			}
			return;
		}
		Debug.Log("CLOUDLOAD: " + file.Filename);
		if (!Social.localUser.authenticated)
		{
			return;
		}
		bool replaced = false;
		for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
		{
			if (GameCenterAchievement.usedDataList[i].Filename == file.Filename)
			{
				if (!GameCenterAchievement.usedDataList[i].IsOpen)
				{
					replaced = true;
					GameCenterAchievement.usedDataList.RemoveAt(i);
				}
				break;
			}
		}
		if (replaced)
		{
			GameCenterAchievement.usedDataList.Insert(0, file);
		}
		((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(file, this.OnLoadComplete);
	}

	private void OnLoadComplete(SavedGameRequestStatus status, byte[] savedData)
	{
		if (status != SavedGameRequestStatus.Success)
		{
			Debug.Log("LOAD STATUS: " + status);
			if (this.RetryRequest(this.loadDataList))
			{
				this.LoadData(this.loadDataList[0]);
			}
			return;
		}
		// The payload is "file name", "<@@@@@>", the file's prefs value, "<@@@@@>", then the file
		// text, as built by SaveToCloud; anything that does not split into exactly three parts is
		// logged and skipped.
		string[] parts = Encoding.UTF8.GetString(savedData).Split(new string[] { "<@@@@@>" }, StringSplitOptions.None);
		if (parts.Length != 3)
		{
			Debug.Log("READ ERROR: " + parts.Length);
			for (int i = 0; i < parts.Length; i++)
			{
				Debug.Log("READ ERROR: " + parts[i]);
			}
		}
		else
		{
			Debug.Log(parts[0] + " LOAD STATUS: " + status);
			string filePrefsKey = CommonAPI.GetFilePrefsKey(parts[0]);
			PlayerPrefs.SetString(filePrefsKey, parts[1]);
			CommonAPI.WriteToFile(CommonAPI.GetInternalPath() + "/" + parts[0], parts[2], true);
		}
		// A skipped payload still counts as success here, so the chain moves on to the next file.
		this.failedRequests = 0;
		if (this.loadDataList.Count > 0)
		{
			this.loadDataList.RemoveAt(0);
			if (this.loadDataList.Count <= 0)
			{
				Debug.Log("LOAD ALL FINISHED");
				PlayerPrefs.SetString("SYNCMODE", string.Empty);
				this.StopOpenLoading();
			}
			else
			{
				this.LoadData(this.loadDataList[0]);
			}
		}
	}

	public void SaveAllLocalData()
	{
		Debug.Log("SAVE ALL DATA");
		if (this.openDataList.Count > 0)
		{
			this.StartOpenLoading();
			Debug.Log("SAVE ALL INTERRUPTED FOR OPEN");
			this.saveDelayed = true;
		}
		else
		{
			// Collects the local "WS_*.txt" names, then checks each cloud slot: with no local file
			// it is queued for deletion, and with a current local timestamp it is not uploaded.
			// Local files with no cloud slot are uploaded.
			string[] files = Directory.GetFiles(CommonAPI.GetInternalPath());
			this.saveDataList.Clear();
			foreach (string path in files)
			{
				string[] pathParts = path.Split('/');
				string fileName = pathParts[pathParts.Length - 1];
				if (fileName.StartsWith("WS_") && fileName.EndsWith(".txt"))
				{
					this.saveDataList.Add(fileName);
				}
			}
			this.deleteDataList.Clear();
			for (int j = 0; j < GameCenterAchievement.usedDataList.Count; j++)
			{
				if (!this.saveDataList.Contains(GameCenterAchievement.usedDataList[j].Filename))
				{
					this.deleteDataList.Add(GameCenterAchievement.usedDataList[j].Filename);
				}
				else if (!this.DataOutdated(GameCenterAchievement.usedDataList[j]))
				{
					this.saveDataList.Remove(GameCenterAchievement.usedDataList[j].Filename);
				}
			}
			// The queued deletions are carried out only when an upload chain finishes, in
			// OnSaveComplete; with nothing to upload they are left until the next call clears
			// them.
			if (this.saveDataList.Count > 0)
			{
				this.StartOpenLoading();
				PlayerPrefs.SetString("SYNCMODE", "SAVEALL");
				Debug.Log("BEGIN SAVE ALL: " + this.saveDataList.Count);
				this.SaveData(this.saveDataList[0]);
			}
			else
			{
				this.StopOpenLoading();
			}
		}
	}

	/// <summary>
	/// Used both as a step of the upload chain and alone. When called alone, the file becomes a
	/// one-item queue, so OnSaveComplete treats it as a finished chain.
	/// </summary>
	public void SaveData(string file)
	{
		Debug.Log("CLOUDSAVE: " + file);
		if (Social.localUser.authenticated)
		{
			// Names containing "autosave" are saved without showing the loading panel.
			if (!file.Contains("autosave"))
			{
				this.StartOpenLoading();
			}
			for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
			{
				if (GameCenterAchievement.usedDataList[i].Filename == file)
				{
					if (GameCenterAchievement.usedDataList[i].IsOpen)
					{
						Debug.Log("CLOUDSAVE ALREADY OPENED: " + file);
						if (this.saveDataList.Count <= 0)
						{
							this.saveDataList.Add(file);
						}
						// "CLOUDSAVE" holds the file until its commit succeeds, so that
						// ResumeInterruptedSave can retry it after a restart.
						PlayerPrefs.SetString("CLOUDSAVE", file);
						this.SaveToCloud(SavedGameRequestStatus.Success, GameCenterAchievement.usedDataList[i]);
						return;
					}
					break;
				}
			}
			Debug.Log("CLOUDSAVE NOT OPENED: " + file);
			if (this.saveDataList.Count <= 0)
			{
				this.saveDataList.Add(file);
			}
			PlayerPrefs.SetString("CLOUDSAVE", file);
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(file, DataSource.ReadCacheOrNetwork, true, this.ResolveConflict, this.SaveToCloud);
		}
	}

	private void SaveToCloud(SavedGameRequestStatus status, ISavedGameMetadata gameData)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			Debug.Log("SAVETOCLOUD: " + gameData.Filename);
			string payload = CommonAPI.ReadFromFile(CommonAPI.GetInternalPath() + "/" + gameData.Filename);
			string filePrefsKey = CommonAPI.GetFilePrefsKey(gameData.Filename);
			// Without the prefs key the bare file text is committed, which OnLoadComplete will not
			// split into three parts.
			if (PlayerPrefs.HasKey(filePrefsKey))
			{
				payload = gameData.Filename + "<@@@@@>" + PlayerPrefs.GetString(filePrefsKey) + "<@@@@@>" + payload;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(payload);
			// An empty metadata update changes only the data, not the slot's description or other
			// fields.
			SavedGameMetadataUpdate updateForMetadata = new SavedGameMetadataUpdate.Builder().Build();
			((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(gameData, updateForMetadata, bytes, this.OnSaveComplete);
		}
		else
		{
			Debug.Log("SAVETOCLOUD " + this.saveDataList[0] + " FAILED: " + status);
			if (this.RetryRequest(this.saveDataList))
			{
				this.SaveData(this.saveDataList[0]);
			}
		}
	}

	private void OnSaveComplete(SavedGameRequestStatus status, ISavedGameMetadata gameData)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			Debug.Log(gameData.Filename + " SAVE STATUS: " + status);
			this.failedRequests = 0;
			// The committed time becomes both the file's local timestamp and "UPDATELOCAL", so
			// DataOutdated and SyncAllData see this file as current.
			string timestamp = gameData.LastModifiedTimestamp.ToString();
			PlayerPrefs.SetString(gameData.Filename + "Timestamp", timestamp);
			PlayerPrefs.SetString("UPDATELOCAL", timestamp);
			PlayerPrefs.SetString("CLOUDSAVE", string.Empty);
			for (int i = 0; i < GameCenterAchievement.usedDataList.Count; i++)
			{
				if (GameCenterAchievement.usedDataList[i].Filename == gameData.Filename)
				{
					GameCenterAchievement.usedDataList.RemoveAt(i);
					break;
				}
			}
			// The refreshed metadata replaces the old entry and goes to the end of the list.
			GameCenterAchievement.usedDataList.Add(gameData);
			if (this.syncDelayed)
			{
				this.syncDelayed = false;
				// Runs before the queue advances; this is how the sync parked by
				// ResumeInterruptedSave continues.
				this.SyncAllData();
			}
			// The head is removed only if it is this file. When the queue empties, slots with no
			// local file are deleted, SYNCMODE is cleared and the panel closes.
			if (this.saveDataList.Count > 0 && this.saveDataList[0] == gameData.Filename)
			{
				this.saveDataList.RemoveAt(0);
				Debug.Log("SAVEDATACOUNT (SUBTRACT): " + this.saveDataList.Count);
				if (this.saveDataList.Count <= 0)
				{
					Debug.Log("SAVE ALL FINISHED");
					this.DeleteUnusedData(false);
					PlayerPrefs.SetString("SYNCMODE", string.Empty);
					this.StopOpenLoading();
				}
				else
				{
					this.SaveData(this.saveDataList[0]);
				}
			}
			else if (this.saveDataList.Count <= 0)
			{
				this.StopOpenLoading();
			}
		}
		else
		{
			Debug.Log("SAVE STATUS: " + status);
			if (this.RetryRequest(this.saveDataList))
			{
				this.SaveData(this.saveDataList[0]);
			}
		}
	}

	private bool RetryRequest(List<string> chain)
	{
		// After three retries in a row the chain stops, and SYNCMODE or CLOUDSAVE, still set, has
		// the next sync resume it.
		if (this.failedRequests++ < 3)
		{
			return true;
		}
		this.failedRequests = 0;
		chain.Clear();
		this.StopOpenLoading();
		return false;
	}

	/// <summary>
	/// Returns true once it has restarted a single save left in "CLOUDSAVE"; the save itself runs
	/// asynchronously.
	/// </summary>
	private bool ResumeInterruptedSave()
	{
		if (PlayerPrefs.GetString("CLOUDSAVE", string.Empty) == string.Empty)
		{
			Debug.Log("NO INTERRUPTED SAVES");
			return false;
		}
		Debug.Log("INTERRUPTED SAVE: " + PlayerPrefs.GetString("CLOUDSAVE"));
		this.SaveData(PlayerPrefs.GetString("CLOUDSAVE"));
		return true;
	}

	public void StartOpenLoading()
	{
		// Only one panel and one animation exist at a time; repeated calls do nothing.
		if (this.loadingRoutine != null)
		{
			return;
		}
		Debug.Log("OPEN LOADING START");
		GameObject panel = this.commonScreenObject.createPrefab(GameObject.Find("Anchor_centre"), "Panel_OpenLoading", "Prefab/Loading/Panel_RestoreLoading", Vector3.zero, Vector3.one, Vector3.zero);
		UITexture circleTexture = this.commonScreenObject.findChild(panel, "RestoreCheckRoot/Circle").GetComponent<UITexture>();
		this.loadingRoutine = this.StartCoroutine(this.PlayLoadingAnimation(circleTexture));
	}

	/// <summary>
	/// Every 0.05 s the circle's fill moves 0.1 in the current direction; when the fill is exactly
	/// 0 or 1 the direction reverses and the texture's invert flag toggles. It loops until
	/// StopOpenLoading stops the coroutine.
	/// </summary>
	private IEnumerator PlayLoadingAnimation(UITexture circleTexture)
	{
		float increment = -0.1f;
		while (true)
		{
			if (circleTexture.fillAmount != 1f && circleTexture.fillAmount != 0f)
			{
				circleTexture.fillAmount += increment;
			}
			else
			{
				increment *= -1f;
				circleTexture.invert = !circleTexture.invert;
				circleTexture.fillAmount += increment;
			}
			yield return new WaitForSeconds(0.05f);
		}
	}

	public void StopOpenLoading()
	{
		if (this.loadingRoutine == null)
		{
			return;
		}
		Debug.Log("OPEN LOADING STOPPED");
		this.StopCoroutine(this.loadingRoutine);
		this.loadingRoutine = null;
		this.commonScreenObject.destroyPrefabImmediate(GameObject.Find("Panel_OpenLoading"));
		// Each time the panel closes, a background open pass over unopened slots begins.
		this.OpenAllData();
	}
}
