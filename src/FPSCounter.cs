/*
 * Measures average frame rate over a timed window. SampleFPS sets the window and an optional
 * warm-up delay, then activates a lazily created hidden counter. Update adds one reading per frame
 * until the window ends, then sets IsSampleReady and deactivates, after which FPS gives the mean.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    public static FPSCounter Instance
    {
        get
        {
            // Created inactive so that no frames are counted before SampleFPS activates it.
            if ( _instance == null )
            {
                _instance = new GameObject( "FPSCounter", new System.Type[] { typeof( FPSCounter ) } ).
                    GetComponent<FPSCounter>();
                _instance.gameObject.SetActive( false );
            }

            return _instance;
        }
    }

    float _fpsTotal;
    int _frames;
    float _sampleDuration;
    float _currentSampleDuration;
    float _waitBeforeSample;
    float _currentWaitBeforeSample;
    
    static FPSCounter _instance;

    public static bool IsSampleReady { get; private set; }

    public static bool IsFPSValid
    {
        get { return Instance._frames > 0; }
    }
    
    public static float FPS
    {
        get { return Instance._frames > 0 ? Instance._fpsTotal / Instance._frames : 0; }
    }
    
    public static void SampleFPS ( float _duration, float _wait = 0 )
    {
        Instance._sampleDuration = _duration;
        Instance._waitBeforeSample = _wait;
        Instance.gameObject.SetActive( true );
    }

    void Update()
    {
        // Scaled by timeScale, so timeScale 1 and deltaTime 0.02 give 50.
        float fps = Time.timeScale / Time.deltaTime;

        _currentWaitBeforeSample += Time.deltaTime;

        if ( _currentWaitBeforeSample > _waitBeforeSample )
        {
            // Readings are taken while elapsed sample time is at most the duration; the first
            // frame after that ends the sample.
            if ( _currentSampleDuration <= _sampleDuration )
            {
                _fpsTotal += fps;
                ++_frames;
            }
            else
            {
                IsSampleReady = true;
                this.gameObject.SetActive( false );
            }
            
            _currentSampleDuration += Time.deltaTime;
        }
    }
}
