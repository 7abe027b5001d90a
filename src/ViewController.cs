/*
 * Caches CommonScreenObject in Awake, so that object must already exist. Showing the menu logs
 * SHOW ICLOUD MENU and instantiates Panel_ICloudMenu under Anchor_centre.
 */
using UnityEngine;

public class ViewController : MonoBehaviour
{
	private CommonScreenObject commonScreenObject;

	private void Awake()
	{
		this.commonScreenObject = GameObject.Find("CommonScreenObject").GetComponent<CommonScreenObject>();
	}

	public void showICloudMenu(bool fromSettings)
	{
		Debug.Log("SHOW ICLOUD MENU");
		this.commonScreenObject.createPrefab(GameObject.Find("Anchor_centre"), "Panel_ICloudMenu", "Prefab/Menu/Panel_ICloudMenu", Vector3.zero, Vector3.one, Vector3.zero);
	}
}
