/*
 * Each frame casts a ray along the object's forward axis and, when it hits nothing, returns the
 * given direction. When it is blocked, the code casts rays in the horizontal plane at 36-degree
 * steps and keeps the clear one whose unit endpoint scores lowest by Get.DistanceTo against the
 * point the argument leads to. Debug lines in different colours show each ray and the result.
 */
using UnityEngine;

public class TestVisible : MonoBehaviour
{
    private Vector3 pickedDirection;

    private Vector3 idealDirectionDestination;
    private Vector3 forwardDirectionDestination;
    private Vector3 testDirectionDestination;

    void Update()
    {
        FindIdealDirection(transform.forward);
    }

    private Vector3 FindIdealDirection(Vector3 desiredDestination) {
        var angle = 0f;

        pickedDirection = transform.forward;
        idealDirectionDestination = desiredDestination;
        forwardDirectionDestination = transform.position + desiredDestination;

        RaycastHit hit;
        // Starting at infinity lets the first clear direction always win.
        float distancePicked = float.PositiveInfinity;

        if(Physics.Raycast(transform.position, transform.forward, out hit)) {
            Debug.DrawLine(transform.position, hit.point, Color.magenta);
        }
        else {
            Debug.DrawLine(transform.position, transform.position + (transform.forward * 2f), Color.cyan);
            
            idealDirectionDestination = desiredDestination;
            
            return desiredDestination;
        }

        // The loop runs eleven times, and i = 10 gives 360 degrees, the same direction as i = 0.
        for(var i = 0; i <= 10; ++i) {
            angle = (36 * i);

            // Angles turn from world X toward world Z, so 0 degrees gives (1, 0, 0) and 90 gives
            // roughly (0, 0, 1).
            Vector3 testDirection = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad));

            if(Physics.Raycast(transform.position, testDirection, out hit)) {
                Debug.DrawLine(transform.position, hit.point, Color.red);
            }
            else {
                Debug.DrawLine(transform.position, transform.position + (testDirection * 2f), Color.green);

                testDirectionDestination = transform.position + testDirection;

                var testDistance = Get.DistanceTo(testDirectionDestination, forwardDirectionDestination);

                // With the strict comparison, a later direction at an equal distance does not
                // replace an earlier one.
                if(testDistance < distancePicked) {
                    distancePicked = testDistance;
                    idealDirectionDestination = testDirection;
                }
            }
        }

        // When every test ray hits, the value set at the start is kept, so the line points along
        // the argument, drawn one unit up along the object's up axis.
        Debug.DrawLine(transform.position + transform.up, transform.position + transform.up + (idealDirectionDestination * 2f), Color.cyan);

        return idealDirectionDestination;
    }
}
