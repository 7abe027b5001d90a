/*
 * Static helpers over the device data folder and the log: whole-file read, overwrite or append, a
 * check for WS_*.txt saves, a save file's PlayerPrefs key, and a fixed map from achievement ref
 * IDs to string achievement IDs, with empty for any other ID.
 */
using System.IO;
using UnityEngine;

public static class CommonAPI
{
	public static void debug(string text)
	{
		Debug.Log(text);
	}

	public static string GetInternalPath()
	{
		return Application.persistentDataPath;
	}

	public static string ReadFromFile(string path)
	{
		return File.ReadAllText(path);
	}

	public static void WriteToFile(string path, string text, bool overwrite)
	{
		if (overwrite)
		{
			File.WriteAllText(path, text);
		}
		else
		{
			File.AppendAllText(path, text);
		}
	}

	public static string GetFilePrefsKey(string fileName)
	{
		// For example, "WS_a.txt" gives the key "WS_a". Every ".txt" in the name is removed, not
		// only the last one.
		return fileName.Replace(".txt", string.Empty);
	}

	public static bool LocalEmpty()
	{
		return Directory.GetFiles(CommonAPI.GetInternalPath(), "WS_*.txt").Length == 0;
	}

	public static string convertAchievementRefIdToAndroidID(string refID)
	{
		switch (refID)
		{
		case "ACH001":
			return "achievement_sold_10";
		case "ACH002":
			return "achievement_crafted_sword_3";
		}
		return string.Empty;
	}
}
