/// <summary>
/// Holds one row of the Data/Achievement table as GameData parsed it, with its six fields in file
/// order; each getter returns one field unchanged. The successCondition, reqCount, checkString and
/// checkNum values line up with the parameters of ShopMenuController.checkUnlockCondition.
/// </summary>
public class Achievement
{
	private string refID;
	private string steamID;
	private string successCondition;
	private int reqCount;
	private string checkString;
	private int checkNum;

	public Achievement(string refID, string steamID, string successCondition, int reqCount, string checkString, int checkNum)
	{
		this.refID = refID;
		this.steamID = steamID;
		this.successCondition = successCondition;
		this.reqCount = reqCount;
		this.checkString = checkString;
		this.checkNum = checkNum;
	}

	public string getAchivementRefID()
	{
		return this.refID;
	}

	public string getSteamID()
	{
		return this.steamID;
	}

	public string getSuccessCondition()
	{
		return this.successCondition;
	}

	public int getReqCount()
	{
		return this.reqCount;
	}

	public string getCheckString()
	{
		return this.checkString;
	}

	public int getCheckNum()
	{
		return this.checkNum;
	}
}
