using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the wheel object clockwise over a run, slowing down, and stops it on the forced segment;
/// then every callback gets that segment's clockwise index.
/// </summary>
public class SpinWheel
{
    public float wheelOffset;

    private readonly int segmentCount;
    private readonly List<Action<int>> callbacks = new List<Action<int>>();
    private GameObject wheel;
    private int forcedIndex;
    private float angle;

    public SpinWheel(int segments)
    {
        segmentCount = segments;
    }

    public void setWheel(GameObject wheelObject)
    {
        wheel = wheelObject;
    }

    public void AddCallback(Action<int> callback)
    {
        callbacks.Add(callback);
    }

    public void ForceStopAt(int clockwiseIndex)
    {
        forcedIndex = clockwiseIndex;
    }

    public IEnumerator StartNewRun(float duration)
    {
        float segmentAngle = 360f / segmentCount;
        // Three whole turns, then on to the forced segment (clockwise turns the z angle down).
        float start = angle;
        float target = -(360f * 3 + forcedIndex * segmentAngle);
        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            float t = Math.Min(timer / duration, 1f);
            // Ease-out cubic: fast at first, slowing to a stop.
            float eased = 1f - (1f - t) * (1f - t) * (1f - t);
            SetAngle(start + (target - start) * eased);
            yield return null;
        }

        SetAngle(target);
        angle = -forcedIndex * segmentAngle;
        foreach (var callback in callbacks)
            callback(forcedIndex);
    }

    private void SetAngle(float z)
    {
        if (wheel != null)
            wheel.transform.localEulerAngles = new Vector3(0f, 0f, ((wheelOffset + z) % 360f + 360f) % 360f);
    }
}
