/*
 * Each time it is enabled, schedules Recycle after timeToRecycle seconds, on component if one is
 * set and otherwise on this transform.
 */
using UnityEngine;

public class timedRecycle : MonoBehaviour
{
    public Component component;
    public float timeToRecycle = 1;

    private void OnEnable()
    {
        Invoke("doRecycle", timeToRecycle);
    }

    void doRecycle()
    {
        if(component == null)
        {
            transform.Recycle();
        } else
        {
            component.Recycle();
        }
    }
}
