using UnityEngine;

/// <summary>
/// Moves its object's local position and Euler angles in a straight line to the targets over
/// Duration seconds of game time, then calls the callback given to StartMove once.
/// </summary>
public class MoveTo : MonoBehaviour {

    public Vector3 TargetPosition;
    public Vector3 TargetRotation;
    public float Duration = 1f;
    private Vector3 startPosition;
    private Vector3 startRotation;
    private float elapsed;
    private bool moving;
    private System.Action done;

    public void StartMove() {
        StartMove(null);
    }

    /// <summary>
    /// Replaces a running move and its callback, and activates the object.
    /// </summary>
    public void StartMove(System.Action callback) {
        gameObject.SetActive(true);
        startPosition = transform.localPosition;
        startRotation = transform.localEulerAngles;
        elapsed = 0;
        moving = true;
        done = callback;
    }

    void Update () {
        if (!moving) {
            return;
        }
        elapsed += Time.deltaTime;
        float t = elapsed / Duration;
        transform.localPosition = Vector3.Lerp(startPosition, TargetPosition, t);
        transform.localEulerAngles = Vector3.Lerp(startRotation, TargetRotation, t);
        if (t >= 1) {
            moving = false;
            if (done != null) {
                done();
            }
        }
    }
}
