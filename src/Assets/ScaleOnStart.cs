/*
 * Applies the set local scale while enabled and restores the prior one.
 */
using UnityEngine;

public class ScaleOnStart : MonoBehaviour
{
	public Vector3 scale;
	Vector3 oscale;
	void OnEnable()
	{
		oscale = transform.localScale;
		transform.localScale = scale;
	}

	void OnDisable()
	{
		transform.localScale = oscale;
	}
}
