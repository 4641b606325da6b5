/*
 * Animates one float property of a renderer's shared material toward a target. FadeValue cancels
 * any running fade first, and Start snaps the property to 0.
 */
using UnityEngine;
using System.Collections;

public class FadeMaterialValue : MonoBehaviour
{

	public Renderer m_renderer ;
	public string m_propertyName = string.Empty ;


	// Use this for initialization
	void Start()
	{
		this.StartCoroutine (FadeTo (0f,0f)) ;
	}

	public void FadeValue(float p_newValue, float p_duration)
	{
		this.StopAllCoroutines();
		if (m_renderer != null && gameObject.activeInHierarchy)
		{
			this.StartCoroutine(FadeTo(p_newValue, p_duration));
		}
	}

	void OnDestroy()
	{
		this.StopAllCoroutines();
	}

	public IEnumerator FadeTo(float p_newValue, float p_duration)
	{
		// Stock the previous value in case of interruption
		float previousValue = m_renderer.sharedMaterial.GetFloat(m_propertyName) ;

		// t rises by deltaTime/duration after each frame, so 0.5 s at 60 fps takes about 30
		// frames. The final SetFloat lands exactly on the target, and a zero duration skips
		// straight to it.
		if (p_duration > 0)
		{
			float t = 0;
			while (t < 1f)
			{
				m_renderer.sharedMaterial.SetFloat(m_propertyName,Mathf.Lerp(previousValue,p_newValue,t)) ;
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime / p_duration;
			}
		}
		m_renderer.sharedMaterial.SetFloat(m_propertyName,p_newValue);
	}
}
