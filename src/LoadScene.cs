/*
 * Fades the screen out and waits frame by frame until PathManager reports it is initialized. It
 * then loads m_sceneName, after m_delay seconds if that is positive.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
	public string m_sceneName;
	public float m_delay;

	private IEnumerator Start()
	{
		CameraFade.StartFade(FadeMode.Out, true);
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while(!PathManager.IsInitialized);

		if(m_delay > 0.0f)
		{
			// Invoke finds Load by its name, so renaming the method breaks the delayed path.
			Invoke("Load", m_delay);
		}
		else
		{
			Load();
		}
	}

	private void Load()
	{
		SceneManager.LoadScene(m_sceneName);
	}
}
