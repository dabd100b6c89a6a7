/*
 * Jitters a transform's local position around a rest position, with an amplitude that shrinks each
 * frame until it reaches zero and the rest position is restored. Calling shake again replaces a
 * running shake, and re-enabling snaps the transform back to rest.
 */
using System.Collections;
using UnityEngine;

public class Shake : MonoBehaviour
{
    public Transform targetTransform;

    private Vector3 originalPos;
    private bool init;

    void Start()
    {
        if (!targetTransform) targetTransform = transform;

        originalPos = targetTransform.localPosition;
        init = true;
        // A transform tagged MainCamera always rests at local zero, not at its starting offset.
        if (targetTransform.tag == "MainCamera")
        {
            originalPos = Vector3.zero;
        }
    }

    public void OnEnable()
    {
        if (init) targetTransform.localPosition = originalPos;
    }

    public void shake(float shakeIntensity)
    {
        // Stopping by name matches the name-based start, so a new shake restarts the effect
        // instead of stacking.
        StopCoroutine("ShakeEffect");
        StartCoroutine("ShakeEffect", shakeIntensity);
    }

    private IEnumerator ShakeEffect(float shakeIntensity)
    {
        float shake = shakeIntensity;
        // Stronger shakes also decay faster: intensity 2 falls at 3 per second and lasts about
        // 0.67 s, while intensity 0.5 falls at 1.5 per second and lasts about 0.33 s.
        float decreaseRate = 1f + shakeIntensity;

        while (shake > 0f)
        {
            yield return null;
            targetTransform.localPosition = originalPos + Random.insideUnitSphere * shake;
            shake -= Time.deltaTime * decreaseRate;
            // When paused, deltaTime is zero and the amplitude would never fall, so the shake ends
            // at once and the position is reset.
            if (Time.timeScale == 0f)
            {
                shake = 0f;
            }
            if (shake <= 0f) targetTransform.localPosition = originalPos;
        }
    }
}
