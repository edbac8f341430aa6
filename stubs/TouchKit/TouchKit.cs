// Stand-in for TouchKit (gesture recognizers): the game registers recognizers; the host performs a
// swipe or a pinch, which reaches every registered recognizer of that kind.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum TKSwipeDirection { Left, Right }

public abstract class TKAbstractGestureRecognizer { }

public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
    public TKSwipeRecognizer(float minimumDistanceCm, float timeToSwipe) { }
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
    public TKSwipeDirection completedSwipeDirection { get; private set; }
    internal void Recognize(TKSwipeDirection direction)
    {
        completedSwipeDirection = direction;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;
    public float accumulatedScale { get; private set; } = 1f;
    internal void Recognize(float scale)
    {
        accumulatedScale = scale;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public static class TouchKit
{
    static readonly PerRun<List<TKAbstractGestureRecognizer>> recognizers = new PerRun<List<TKAbstractGestureRecognizer>>();
    static List<TKAbstractGestureRecognizer> Current { get { return recognizers.Value; } }

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer) { Current.Add(recognizer); }
    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer) { Current.Remove(recognizer); }

    /// <summary>The host swipes a finger across the screen.</summary>
    public static void Swipe(TKSwipeDirection direction)
    {
        foreach (var r in Current.OfType<TKSwipeRecognizer>().ToList()) r.Recognize(direction);
    }
    /// <summary>The host pinches: scale above 1 spreads the fingers, below 1 brings them together.</summary>
    public static void Pinch(float scale)
    {
        foreach (var r in Current.OfType<TKPinchRecognizer>().ToList()) r.Recognize(scale);
    }
}
