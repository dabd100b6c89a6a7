/*
 * Raises a gate while any collider on the player layer stays in this object's trigger, and lowers
 * it once no such collider has been seen for closeAfterTime seconds. OnTriggerStay stamps the time
 * of the last sighting, Update compares that stamp with the delay each frame, and the Open setter
 * tweens the gate, plays the door sound and stores the new state.
 */
using DG.Tweening;
using UnityEngine;

public class ProximityGate : MonoBehaviour
{
    public Transform GateObject;
    public float ClosedY;
    public float OpenY;
    private float lastTimeFoundSomeone;
    public LayerMask playerLayer;

    public bool Open { get => _open; set {
            // Killing the running tween first lets a reversal start at once from wherever the gate
            // is. Opening takes 0.75 s with an easing curve; closing takes 1.2 s with a bounce.
            GateObject.DOKill();
            GateObject.DOMoveY(value ? OpenY : ClosedY, value ? 0.75f : 1.2f).SetEase(value ? Ease.OutQuad : Ease.OutBounce);
            SoundManagerExtensionMethods.PlaySound("MetalDoorMove", GateObject.transform.position);
            _open = value;
        }
    }

    private bool _open;
    private float closeAfterTime = 3f;
    // Start is called before the first frame update
    void Start()
    {
        // Backdating the stamp by twice the delay makes the interval count as already elapsed, so
        // the first Update keeps the gate closed.
        lastTimeFoundSomeone = Time.time - closeAfterTime * 2f;
        Open = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Each line fires only when the wanted state differs from Open, so the tween and the sound
        // run once per change, not every frame.
        if (Get.IntervalElapsedSince(lastTimeFoundSomeone, closeAfterTime) && Open) Open = false;
        if (!Get.IntervalElapsedSince(lastTimeFoundSomeone, closeAfterTime) && !Open) Open = true;
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.IsInLayerMask(playerLayer))
        {
            lastTimeFoundSomeone = Time.time;
        }
    }
}
