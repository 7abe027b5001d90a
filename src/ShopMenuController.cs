/*
 * Adds addCount to the stored count under successCondition + checkString and compares the sum with
 * reqCount. For example, a stored 12 plus 0 meets a reqCount of 10.
 */
using UnityEngine;

public class ShopMenuController : MonoBehaviour
{
	public bool checkUnlockCondition(string successCondition, int reqCount, string checkString, int checkNum, int addCount)
	{
		return PlayerPrefs.GetInt(successCondition + checkString, 0) + addCount >= reqCount;
	}
}
