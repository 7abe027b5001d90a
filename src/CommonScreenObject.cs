/*
 * Scene helpers. createPrefab loads a prefab through Resources, instantiates it, then names it and
 * sets its parent and local transform. findChild follows a slash path below a root and throws when
 * nothing matches. destroyPrefabImmediate removes an object.
 */
using UnityEngine;

public class CommonScreenObject : MonoBehaviour
{
	public GameObject createPrefab(GameObject parent, string name, string prefabPath, Vector3 localPosition, Vector3 localScale, Vector3 localEulerAngles)
	{
		GameObject gameObject = Object.Instantiate(Resources.Load<GameObject>(prefabPath));
		gameObject.name = name;
		gameObject.transform.parent = parent.transform;
		gameObject.transform.localPosition = localPosition;
		gameObject.transform.localScale = localScale;
		gameObject.transform.localEulerAngles = localEulerAngles;
		return gameObject;
	}

	public GameObject findChild(GameObject root, string path)
	{
		return root.transform.Find(path).gameObject;
	}

	public void destroyPrefabImmediate(GameObject obj)
	{
		Object.DestroyImmediate(obj);
	}
}
