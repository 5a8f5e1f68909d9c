/*
 * Contract for a screen element that takes touch input. It has a hit test on a position, plus
 * handlers for single-finger, two-finger, index-free and two-point gestures. Each handler returns
 * a bool. InputType exposes the input flags of the component, so a caller can read which kinds of
 * input it takes.
 */
using UnityEngine;

public interface IInputComponent
{
    InputFlags InputType { get; }

    bool Contains(Vector2 fingerPos);

    bool OnFingerDown(int fingerIndex, Vector2 fingerPos);
    bool OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown);

    /// <summary>
    /// Stationary and move events come as Begin, ongoing and End handlers. The stationary handlers
    /// also pass the elapsed time.
    /// </summary>
    bool FingerStationaryBegin(int fingerIndex, Vector2 fingerPos);
    bool FingerStationary(int fingerIndex, Vector2 fingerPos, float elapsedTime);
    bool FingerStationaryEnd(int fingerIndex, Vector2 fingerPos, float elapsedTime);

    bool FingerMoveBegin(int fingerIndex, Vector2 fingerPos);
    bool FingerMove(int fingerIndex, Vector2 fingerPos);
    bool FingerMoveEnd(int fingerIndex, Vector2 fingerPos);

    bool FingerLongPress(int fingerIndex, Vector2 fingerPos);

    /// <summary>
    /// Drag begin gets both the current position and the start position, and drag move gets a
    /// delta.
    /// </summary>
    bool FingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos);
    bool FingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta);
    bool FingerDragEnd(int fingerIndex, Vector2 fingerPos);

    bool FingerTap(int fingerIndex, Vector2 fingerPos);
    bool FingerDoubleTap(int fingerIndex, Vector2 fingerPos);

    bool FingerSwipe(int fingerIndex, Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity);

    /// <summary>
    /// Two-finger handlers take no finger index, only one position for the pair of fingers.
    /// </summary>
    bool TwoFingerDragBegin(Vector2 fingerPos, Vector2 startPos);
    bool TwoFingerDragMove(Vector2 fingerPos, Vector2 delta);
    bool TwoFingerDragEnd(Vector2 fingerPos);
    bool TwoFingerTap(Vector2 fingerPos);
    bool TwoFingerSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity);
    bool TwoFingerLongPress(Vector2 fingerPos);

    /// <summary>
    /// These handlers take neither a finger index nor a finger count.
    /// </summary>
    bool LongPress(Vector2 fingerPos);
    bool Tap(Vector2 fingerPos);
    bool DoubleTap(Vector2 fingerPos);
    bool Swipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity);

    /// <summary>
    /// Pinch and rotation take both finger positions. PinchMove reports a delta, RotationMove an
    /// angle delta and RotationEnd the total angle.
    /// </summary>
    bool PinchBegin(Vector2 fingerPos1, Vector2 fingerPos2);
    bool PinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta);
    bool PinchEnd(Vector2 fingerPos1, Vector2 fingerPos2);

    bool RotationBegin(Vector2 fingerPos1, Vector2 fingerPos2);
    bool RotationMove(Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta);
    bool RotationEnd(Vector2 fingerPos1, Vector2 fingerPos2, float totalRotationAngle);
}
