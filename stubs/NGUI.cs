// Stand-in for NGUI's UITexture and UIButton: the members this project's code calls.
using System;
using UnityEngine;

public class UITexture : MonoBehaviour
{
	private float fill = 1f;
	public bool invert;

	public float fillAmount
	{
		get
		{
			return this.fill;
		}
		set
		{
			this.fill = Math.Clamp(value, 0f, 1f);
		}
	}
}

public class UIButton : MonoBehaviour
{
}
