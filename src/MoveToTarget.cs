/*
 * Animates a UI image along a short random curved path to a target, then destroys its object.
 * Awake picks a random Z rotation and sprite, and MoveToPosition must come after it.
 * MoveToPosition builds a three-point Catmull-Rom path, rotates the image back to zero over the
 * same time, and destroys the object on completion.
 */
using UnityEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;

public class MoveToTarget : MonoBehaviour 
{
	public iTween.EaseType m_ease;
	public float m_pointDeviation = 5f;
	private Transform _transform;

	Vector3[] path;
	Vector3 rootPosition;
	
	private DG.Tweening.Sequence 	_tween;

	public List<Sprite>	sprites = new List<Sprite>();
	
	public void MoveToPosition(Vector3 p_position, float p_time, AnimationCurve p_animationCurve)
	{
		GenerateRandomPath(p_position);
		
		_tween = DOTween.Sequence();
		_tween.SetEase(p_animationCurve);
		
		_tween.Append(_transform.DOPath(path, p_time, PathType.CatmullRom , PathMode.Full3D, 10));
		_tween.Join(_transform.DORotate(Vector3.zero, p_time));
		
		_tween.OnComplete(AutoDestroy);
	}

	void OnDestroy()
	{
		if(_tween != null)
			_tween.Kill();
	}

	void Awake()
	{
		_transform = this.transform;
		// Random rot Z
		_transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
		// Select a random sprite
		_transform.GetComponent<UnityEngine.UI.Image>().sprite = sprites[UnityEngine.Random.Range(0,sprites.Count)];
	}

	public void AutoDestroy()
	{
		if(this.gameObject != null)
			Destroy(this.gameObject);
	}
	
	/// <summary>
	/// The middle point shifts x and y by up to m_pointDeviation. The end point shifts the target
	/// by whole numbers from -10 to 9, since integer Random.Range excludes its maximum.
	/// </summary>
	void GenerateRandomPath(Vector3 p_dest)
	{
		// Take root position
		rootPosition = _transform.position;
		// 2 points + 1 destination
		path = new Vector3[3];
		// Start point
		path[0] = rootPosition;
		// Destination point
		path[2] = p_dest + new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10), 0);
		// Filler point (3d feeling)
		float zee = rootPosition.z;
		float wye = rootPosition.y + UnityEngine.Random.Range(-m_pointDeviation, m_pointDeviation);
		float exe = rootPosition.x + UnityEngine.Random.Range(-m_pointDeviation, m_pointDeviation);
		path[1] = new Vector3(exe,wye,zee);
	}
}
