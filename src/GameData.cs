/*
 * Parses the Data/Achievement text resource once into Achievement rows. Each trimmed, non-blank
 * line splits on commas into six fields, with the fourth and sixth read as integers. A shorter
 * line or a non-number in those places throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameData
{
	private List<Achievement> achievementList = new List<Achievement>();

	public GameData()
	{
		string text = Resources.Load<TextAsset>("Data/Achievement").text;
		foreach (string line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			string[] fields = line.Split(',');
			this.achievementList.Add(new Achievement(fields[0], fields[1], fields[2], int.Parse(fields[3]), fields[4], int.Parse(fields[5])));
		}
	}

	public List<Achievement> getAchievementList()
	{
		return this.achievementList;
	}
}
