/*
 * Owns the GameData, built in Awake when the component is added.
 */
using UnityEngine;

public class Game : MonoBehaviour
{
	private GameData gameData;

	private void Awake()
	{
		this.gameData = new GameData();
	}

	public GameData getGameData()
	{
		return this.gameData;
	}
}
