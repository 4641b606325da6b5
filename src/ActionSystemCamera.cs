/*
 * Camera steps that a Sequence runs, each taking the sequence, its current CustomStep and an
 * optional NotificationParameter. SetCameraData and SetCameraDataKey find a CameraFrame by id and
 * store a CameraData (offset position plus zoom) in the sequence context under a variable name.
 * SetCamera later reads that variable and animates the main camera's CameraPan and CameraZoom
 * toward it, so a setter must run first with the same variable name. The other steps toggle user
 * control, shake the view, fade a plane under the main camera and swap which cameras are enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVDENIX.Unity;
using EVDENIX;

public static class ActionSystemCamera
{
    public static void SetCameraData(Sequence p_sequence, CustomStep p_step, string p_id, string p_cameraVariable, NotificationParameter p_notificationParameter = null)
    {
        // The frames are copied into a list so that Find with a predicate can pick the first frame
        // whose m_id matches; if none matches, the context is left unchanged.
        List<CameraFrame> cameraFrames = new List<CameraFrame>();
        cameraFrames.AddRange(UnityEngine.Object.FindObjectsOfType<CameraFrame>());

        CameraFrame camFrameWithID = cameraFrames.Find(c => c.m_id == p_id);
        if (camFrameWithID != null)
        {
            // An m_zoomOverride of zero or below means no override, so the main camera's current
            // orthographic size is kept.
            float zoom = Camera.main.orthographicSize;
            if (camFrameWithID.m_zoomOverride > 0f)
            {
                zoom = camFrameWithID.m_zoomOverride;
            }

            // The camera sits above and behind the frame: a frame at (10, 0, 5) gives a camera
            // position of (10, 30, -22.5).
            CameraData data = new CameraData(camFrameWithID.transform.position + new Vector3(0, 30f, -27.5f), zoom);
            p_sequence.m_context[p_cameraVariable] = data;
        }
    }

    /// <summary>
    /// Works like SetCameraData, except that the frame id is read from the context value stored
    /// under p_key rather than passed in directly.
    /// </summary>
    public static void SetCameraDataKey(Sequence p_sequence, CustomStep p_step, string p_key, string p_cameraVariable, NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_key))
        {
            // ToString lets the stored id be of any type; it is then compared as a string with
            // each frame's m_id.
            string id = p_sequence.m_context[p_key].ToString();

            List<CameraFrame> cameraFrames = new List<CameraFrame>();
            cameraFrames.AddRange(UnityEngine.Object.FindObjectsOfType<CameraFrame>());

            CameraFrame camFrameWithID = cameraFrames.Find(c => c.m_id == id);
            if ((camFrameWithID != null) && (Camera.main != null))
            {
                float zoom = Camera.main.orthographicSize;
                if (camFrameWithID.m_zoomOverride > 0f)
                {
                    zoom = camFrameWithID.m_zoomOverride;
                }

                CameraData data = new CameraData(camFrameWithID.transform.position + new Vector3(0, 30f, -27.5f), zoom);
                p_sequence.m_context[p_cameraVariable] = data;
            }
        }
    }

    public static void SetCamera(Sequence p_sequence, CustomStep p_step, string p_cameraVariable, float p_animationTime, AnimationCurve p_curve, bool p_ignoreZoom, NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_cameraVariable))
        {
            // The as cast yields null if the stored value is not a CameraData.
            CameraData data = p_sequence.m_context[p_cameraVariable] as CameraData;

            CameraPan pan = Camera.main.GetComponent<CameraPan>();
            pan.SetDestination(data.m_position, true, p_animationTime, p_curve);

            // When p_ignoreZoom is true, the camera only pans and keeps its current zoom.
            if (p_ignoreZoom == false)
            {
                CameraZoom zoom = Camera.main.GetComponent<CameraZoom>();
                zoom.SetZoom(data.m_zoom, p_animationTime, p_curve);
            }
        }
    }

    public static void EnableCameraControl(Sequence p_sequence, CustomStep p_step, bool p_enable, NotificationParameter p_notificationParameter = null)
    {
        CameraPan pan = Camera.main.GetComponent<CameraPan>();
        if (pan != null)
        {
            // The flag is the inverse of p_enable, so passing true clears the lock on both pan and
            // zoom.
            pan.m_disableUserInteraction = !p_enable;
        }

        CameraZoom zoom = Camera.main.GetComponent<CameraZoom>();
        if (zoom != null)
        {
            zoom.m_disableUserInteraction = !p_enable;
        }
    }

    public static void ShakeCamera(Sequence p_sequence, CustomStep p_step, float p_time, float p_magnitude, NotificationParameter p_notificationParameter = null)
    {
        // The shake rotates only around the z axis, rolling the view by p_magnitude for p_time
        // seconds.
        iTween.ShakeRotation(Camera.main.gameObject,
            iTween.Hash(   "z",     p_magnitude,
                            "time",  p_time));

    }

    public static void FadeCamera(Sequence p_sequence, CustomStep p_step, float p_time, Color p_colorStart, Color p_colorEnd, NotificationParameter p_notificationParameter = null)
    {
        GameObject main = Camera.main.gameObject;
        // The first MeshRenderer found on the main camera or its children serves as the fade
        // plane; without one, the step does nothing.
        MeshRenderer planeRenderer = main.GetComponentInChildren<MeshRenderer>();

        if (planeRenderer != null)
        {
            // The renderer is shown and set to the start colour before the tween, so the fade
            // always begins from p_colorStart; it is not hidden again afterwards.
            planeRenderer.enabled = true;
            planeRenderer.material.color = p_colorStart;

            iTween.ColorTo(   planeRenderer.gameObject,
                            iTween.Hash(    "time",         p_time,
                                            "color",        p_colorEnd));

        }
    }

    public static void SwitchCameras(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
    {
        Camera[] cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
        // Camera.main is captured before the loop, because disabling cameras inside the loop would
        // change what Camera.main returns.
        Camera main = Camera.main;

        for(int i = 0; i < cameras.Length; ++i)
        {
            Camera camera = cameras[i];
            // Every found camera except the current main one is enabled, and the main one is
            // disabled; with two cameras, this swaps them.
            camera.enabled = (camera != main);

            // The audio listener, pan and zoom components follow their camera's enabled state, so
            // only enabled cameras listen and react to input.
            AudioListener audioListener = camera.GetComponent<AudioListener>();
            if (audioListener != null)
            {
                audioListener.enabled = camera.enabled;
            }

            CameraPan pan = camera.GetComponent<CameraPan>();
            if (pan != null)
            {
                pan.enabled = camera.enabled;
            }

            CameraZoom zoom = camera.GetComponent<CameraZoom>();
            if (zoom != null)
            {
                zoom.enabled = camera.enabled;
            }
        }
    }
}
