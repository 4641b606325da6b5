/*
 * Shows frame time and frame rate on a Text, keeping only the first instance alive across scenes
 * and destroying later copies.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    public Text m_text;

    float deltaTime = 0.0f;

    public static FPSDisplay _fpsDisplay = null;

    void Start()
    {
        if (_fpsDisplay == null)
        {
            _fpsDisplay = this;
            GameObject.DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Moves the smoothed value 10% toward each new delta; an average of 0.02 shows "20.0 ms
        // (50 fps)".
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        m_text.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }
}
