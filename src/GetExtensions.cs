/*
 * Static extension helpers for a Unity game, grouped loosely into collection cleanup, vector and
 * transform math, time checks, UI and rich-text formatting, packet-id arithmetic and lookups over
 * shared registries. Most methods stand alone; they share state only through static fields they
 * read. The ground probes clamp their ray origins to HighestPoint.highest. Rainbow reads the
 * palettes on CxLauncher. The GetPlayer and transform-tool lookups scan CPlayerManager.playersList
 * and TransformToolHelper.mHelpers linearly. A HighestPoint component has to run Awake before the
 * ground probes for them to use the scene's ceiling instead of the default of 7.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using WhatTheBox;
using System.Globalization;
using GameSparks.RT;
using System.Text.RegularExpressions;

public static class Get
{
    public const int None = -1;
    //Nice for debugging arrays, list and stuff.
    public static string ArrayToString<T>(T[] array, string delimiter = " - ")
    {
        // The first element is written without a leading delimiter, and null elements print as " *
        // ". For example, {1, null, 3} gives "1 -  *  - 3". An empty array returns an empty
        // string.
        string returnString = string.Empty;
        int l = array.Length;
        for (int i = 0; i < l; i++)
        {
            if (i == 0)
            {
                if (array[i] != null)
                { returnString = array[i].ToString(); }
                else
                { returnString = " * "; }
            }
            else
            {
                if (array[i] != null)
                { returnString = returnString + delimiter + array[i].ToString();}
                else
                { returnString = returnString + delimiter + " * "; }
            }
        }
        return returnString;
    }


    /// <summary>
    /// T is constrained only to class, so == here is reference equality. Overloaded == operators
    /// and Equals overrides on the value type are not used.
    /// </summary>
    private static bool Compare<T>(T x, T y) where T : class
    {
        return x == y;
    }

    public static void RemoveValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TValue testValue)
    where TValue : class
    {
        // ToList copies the matching pairs first, because removing from the dictionary while
        // enumerating it live would invalidate the enumerator. Every key whose value is the same
        // instance as testValue is removed.
        foreach (var kvp in dict.Where(kvp => Get.Compare(kvp.Value, testValue)).ToList())
            dict.Remove(kvp.Key);
    }

    public static void UpdateKey<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey, TValue newValue)
    {
        TValue val;
        // The old entry is dropped whatever its value, and its value is discarded. If oldKey
        // equals newKey, the entry is removed and then re-added below with newValue.
        if (dict.TryGetValue(oldKey, out val))
            dict.Remove(oldKey);
        TValue valNew;
        // An existing newKey is overwritten rather than added, because Add would throw on a
        // duplicate key.
        if (dict.TryGetValue(newKey, out valNew))
            dict[newKey] = newValue;   // Update.
        else
            dict.Add(newKey, newValue); // Insert. 
    }

    public static T GetRandom<T>(this List<T> list)
    {
        // The integer overload of Random.Range excludes its upper bound, so the index lies in
        // 0..Count-1. An empty list leaves no valid index.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T GetRandom<T>(this T[] list)
    {
        return list[UnityEngine.Random.Range(0, list.Length)];
    }

    public static void RemoveNullEntries<T>(this List<T> list)
    {
        int i = list.Count;
        // The list is walked from the end so that RemoveAt only shifts elements that have already
        // been checked.
        while (i-- > 0)
        {
            if (list[i] == null)
            {
                list.RemoveAt(i);
            }
        }
    }

    public static void RemoveNullEntries<T>(this Dictionary<T, T> list)
    {
        int i = list.Count;
        while (i-- > 0)
        {
            // ElementAt re-enumerates the dictionary at each step, so each index costs a walk, and
            // the whole pass is quadratic. Going backwards keeps the lower positions stable after
            // a removal.
            var entry = list.ElementAt(i);
            if (entry.Value == null)
            {
                list.Remove(list.ElementAt(i).Key);
            }

        }
    }

    public static void RemoveNullEntries<T>(this HashSet<T> list)
    {
        int i = list.Count;
        while (i-- > 0)
        {
            // A HashSet holds at most one null, so at most one removal happens here.
            if (list.ElementAt(i) == null)
            {
                list.Remove(list.ElementAt(i));
            }
        }
    }

    public static void SetLayerRecursively(this GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        // Enumerating a Transform yields only its direct children; the recursive call reaches the
        // deeper levels.
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    public static bool Approximately(this Vector3 point, Vector3 other)
    {
        // Each axis is compared with Mathf.Approximately, so the vectors match only if all three
        // components are within float tolerance.
        return (Mathf.Approximately(point.x, other.x)) && (Mathf.Approximately(point.y, other.y)) && (Mathf.Approximately(point.z, other.z));
    }
    public static bool IsZero(this Vector3 point)
    {
        return Approximately(point, Vector3.zero);
    }

    public static void SetWorldY(this Transform transform, float value)
    {
        // Transform.position returns a copy of the struct, so the copy is edited and then assigned
        // back. The same pattern is used by the other Set helpers below.
        Vector3 t = transform.position;
        t.y = value;
        transform.position = t;
    }
    public static void SetWorldZ(this Transform transform, float value)
    {
        Vector3 t = transform.position;
        t.z = value;
        transform.position = t;
    }

    public static void SetWorldX(this Transform transform, float value)
    {
        Vector3 t = transform.position;
        t.x = value;
        transform.position = t;
    }

    /// <summary>
    /// The SetX, SetY and SetZ variants edit localPosition, which is relative to the parent, while
    /// the SetWorld variants edit world position.
    /// </summary>
    public static void SetX(this Transform transform, float value)
    {
        Vector3 t = transform.localPosition;
        t.x = value;
        transform.localPosition = t;
    }
    public static void SetY(this Transform transform, float value)
    {
        Vector3 t = transform.localPosition;
        t.y = value;
        transform.localPosition = t;
    }

    public static void SetZ(this Transform transform, float value)
    {
        Vector3 t = transform.localPosition;
        t.z = value;
        transform.localPosition = t;
    }

    /// <summary>Normalized.</summary>
    public static Vector3 DirectionTo(this Transform transform, Vector3 position)
    {
        // Normalize of a zero vector returns zero, so a target at the transform's own position
        // gives Vector3.zero.
        return Vector3.Normalize(position - transform.position);
    }
    public static Vector3 DirectionTo(this Vector3 myPos, Vector3 position)
    {
        return Vector3.Normalize(position - myPos);
    }

    /// <summary>Normalized.</summary>
    public static Vector3 DirectionTo(this Transform transform, Transform other)
    {
        return Vector3.Normalize(other.position - transform.position);
    }

    public static float DistanceTo(this Transform transform, Transform other)
    {
        return Vector3.Distance(other.position, transform.position);
    }
    public static float DistanceTo(this Transform transform, Vector3 other)
    {
        return Vector3.Distance(other, transform.position);
    }
    public static float DistanceTo(this Vector3 original, Vector3 other)
    {
        return Vector3.Distance(other, original);
    }
    public static bool IsInRange(this Transform myObject, Vector3 targetPosition, float range)
    {
        Vector3 distance = targetPosition - myObject.position;
        // Squared lengths are compared to avoid a square root, and the test is strict. An offset
        // of (3,4,0) with range 5 gives 25 < 25, which is false.
        return distance.sqrMagnitude < range * range;
    }

    public static bool IsInRange(this Vector3 ObjectPosition, Vector3 targetPosition, float range)
    {
        Vector3 distance = targetPosition - ObjectPosition;
        return distance.sqrMagnitude < range * range;
    }
    public static bool IsInRange(this Transform myObject, Transform target, float range)
    {
        Vector3 distance = target.position - myObject.position;
        return distance.sqrMagnitude < range * range;
    }

    public static bool IsInRangeIgnoreY(this Transform myObject, Transform target, float range)
    {
        Vector3 target_position = target.position;
        Vector3 my_position = myObject.position;
        // Both heights are zeroed so that only horizontal separation counts. A target directly
        // overhead is always in range when range is above zero.
        target_position.y = 0f;
        my_position.y = 0f;

        Vector3 distance = target_position - my_position;
        return distance.sqrMagnitude < range * range;
    }

    public static GameObject[] GetChildrenGameObjects(this Transform t)
    {
        // GetComponentsInChildren includes t itself, and by default it skips inactive objects, so
        // the first element is t's own GameObject.
        Transform[] ts = t.GetComponentsInChildren<Transform>();
        GameObject[] roots = new GameObject[ts.Length];

        for (int I = 0; I < roots.Length; I++)
        {
            roots[I] = ts[I].gameObject;
        }
        return roots;
    }

    public static bool IsOdd(this int value)
    {
        if (value == 0)
        {
            return false;
        }
        // The C# remainder keeps the sign of the dividend, so -3 % 2 is -1, which still counts as
        // odd.
        return !((value % 2) == 0);
    }

    public static void ApplyRandomRotation(this Transform obj, bool allAxis = false)
    {
        if (allAxis)
        {
            // The integer Random.Range yields whole degrees from 0 to 359 on each axis.
            obj.rotation = Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
        }
        else
        {
            // Only yaw is randomised. Pitch and roll are read back from the current Euler angles,
            // which Unity may report in an equivalent form.
            obj.rotation = Quaternion.Euler(obj.rotation.eulerAngles.x, UnityEngine.Random.Range(0, 360), obj.rotation.eulerAngles.z);
        }
    }

    public static float FloatAbs(this float n)
    {
        return n > 0 ? n : -n;
    }

    public static int IntAbs(this int n)
    {
        return n > 0 ? n : -n;
    }

    public static bool InRange(float range_a, float range_b, float value)
    {
        // The bounds may be given in either order. InRange(5, 1, 3) swaps them to 1..5 and returns
        // true, and both ends are inclusive.
        if (range_a > range_b)
        {
            float temp = range_b;
            range_b = range_a;
            range_a = temp;
        }

        return value <= range_b && value >= range_a;
    }


    public static void Shuffle<T>(this T[] arr)
    {
        int i = arr.Length;
        // This is a Fisher–Yates shuffle: each position from the end down to 1 is swapped with a
        // random index from 0..i inclusive. Arrays of length 0 or 1 are left untouched.
        while (--i > 0)
        {
            T temp = arr[i];
            int j;
            arr[i] = arr[j = UnityEngine.Random.Range(0, i + 1)];
            arr[j] = temp;
        }
    }

    public static bool PauseIndependentIntervalElapsedSince(this float thisTime, float interval)
    {
        // realtimeSinceStartup ignores Time.timeScale, so this still advances while the game is
        // paused. With a stamp of 10 and an interval of 2, it returns true from 12 onward.
        if (thisTime + interval > Time.realtimeSinceStartup)
        {
            return false;
        }
        return true;
    }

    public static bool MsecsElapsedSince(this long thisTime, long interval)
    {
        // Ticks divided by TicksPerMillisecond gives milliseconds since year 1 in UTC, so thisTime
        // must have been stored in that same unit.
        if (thisTime + interval > DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond)
        {
            return false;
        }
        return true;
    }

    public static bool IntervalElapsedSince(this CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat thisTime, float interval)
    {
        // The obscured value is cast to a plain float before the comparison. Time.time is scaled
        // time, so this check stalls when timeScale is 0.
        if ((float)thisTime + interval > Time.time)
        {
            return false;
        }
        return true;
    }

    public static bool IntervalElapsedSince(this float thisTime, float interval)
    {
        if (thisTime + interval > Time.time)
        {
            return false;
        }
        return true;
    }

    public static bool isInFront(this Transform transform, Transform Testing, float angle)
    {
        // Vector3.Angle already returns 0..180 degrees, so angle is a half-cone. A value of 60
        // accepts targets inside a 120-degree cone around forward.
        float comingAngle = Vector3.Angle(transform.forward, (Testing.position - transform.position));
        if (Mathf.Abs(comingAngle) < angle)
        {
            return true;
        }
        return false;
    }

    public static bool isInFront(this Transform transform, Transform Testing)
    {
        float angle = 60;
        float comingAngle = Vector3.Angle(transform.forward, (Testing.position - transform.position));
        if (Mathf.Abs(comingAngle) < angle)
        {
            return true;
        }
        return false;
    }

    public static float dotProduct(this Transform transform, Transform testing)
    {
        Vector3 directionToTarget = testing.position - transform.position;
        // The direction is not normalised, so the result grows with distance. Only its sign
        // reliably tells front from behind.
        float dotProduct = Vector3.Dot(directionToTarget, transform.forward);
        return dotProduct;
    }

    public static float dotProduct(this Transform transform, Vector3 testing)
    {
        Vector3 directionToTarget = testing - transform.position;
        float dotProduct = Vector3.Dot(directionToTarget, transform.forward);
        return dotProduct;
    }

    /// <summary>
    /// Point is a position vector to a position. This could also be thought of as a mirror E.g. You are in the direction behind you.
    /// </summary>

    public static Vector3 LookAwayFrom(this Transform transform, Vector3 point)
    {
        // This reflects the point through the transform's position. With the transform at (0,0,0)
        // and a point at (1,0,2), the result is (-1,0,-2).
        point = 2 * transform.position - point;
        return point;
    }

    public static void Print(params object[] input)
    {
        string fullString = string.Empty;

        foreach (var o in input)
        {
            // Each argument is followed by a space, so the logged line ends with a trailing space.
            fullString = fullString + o.ToString() + " ";
        }
        Debug.Log(fullString);
    }

    public static Vector3 MultiplyVectors(this Vector3 v1, Vector3 v2)
    {
        return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
    }

    public static void SetCanvasGroupActive(this CanvasGroup cG, bool active)
    {
        // Alpha, raycast blocking and interactability are switched together, so a hidden group
        // neither shows nor catches clicks.
        cG.alpha = (active == true) ? 1 : 0;
        cG.blocksRaycasts = active;
        cG.interactable = active;
    }

    public static void SetText(this Text txt, string newText)
    {
        // Texts that are null or inactive in the hierarchy are skipped entirely, so a caller must
        // set the value again once the object is shown.
        if ((txt == null) || (!txt.gameObject.activeInHierarchy))
        {
            return;
        }
        if (txt.text != newText)
        {
            txt.text = newText;
        }
    }

    public static bool SetSprite(this Image img, Sprite newSprite)
    {
        if (img == null)
        {
            return false;
        }
        // It returns true whenever an assignment happens. When the current sprite is null, it
        // assigns and returns true without comparing.
        if (img.sprite == null)
        {
            img.sprite = newSprite;
            return true;
        }
        if (img.sprite == newSprite)
        {
            return false;
        }
        img.sprite = newSprite;
        return true;
    }

    public static void HideOrShowCanvasGroupBasedOnAlpha(this CanvasGroup cG)
    {
        if (cG == null)
        {
            return;
        }
        // Only an alpha of exactly 0 deactivates the object; any faded but non-zero alpha keeps it
        // active.
        if (cG.alpha == 0)
        {
            if (cG.gameObject.activeInHierarchy)
            {
                cG.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!cG.gameObject.activeInHierarchy)
            {
                cG.gameObject.SetActive(true);
            }
        }
    }

    public static Vector3 FindGroundPosition(this Vector3 mPos, LayerMask layer,float upOffset = 2.5f)
    {
        RaycastHit t;
        Vector3 origin = mPos;
        // The origin is capped at the scene ceiling from HighestPoint, so the 50-unit sphere cast
        // starts no higher than that.
        origin.y = origin.y > HighestPoint.highest ? HighestPoint.highest : origin.y;

        // Trigger colliders are rejected, and the hit point is lifted by upOffset so the result
        // sits above the surface.
        if (Physics.SphereCast(origin, 0.5f, Vector3.down, out t, 50, layer) && !t.collider.isTrigger)
        {
            Vector3 point = t.point;
            point.y += upOffset;

            return point;
        }

        // The second attempt starts 10 units higher, still capped. A sphere cast does not report
        // colliders it already overlaps at its start, so this can catch ground the first cast
        // began inside. With y=3 and a ceiling of 7, the casts start at 3 and then at 7.
        origin.y += 10;
        origin.y = origin.y > HighestPoint.highest ? HighestPoint.highest : origin.y;

        if (Physics.SphereCast(origin, 0.5f, Vector3.down, out t, 50, layer) && !t.collider.isTrigger)
        {
            Vector3 point = t.point;
            point.y += upOffset;
            return point;
        }
        
        // If neither cast finds solid ground, the input position comes back unchanged, so callers
        // cannot tell success from failure by the result alone.
        return mPos;
    }

    public static bool TestHasGround(this Vector3 mPos, LayerMask layer)
    {
        RaycastHit t;
        Vector3 origin = mPos;
        origin.y += 10;
        origin.y = origin.y > HighestPoint.highest ? HighestPoint.highest : origin.y;

        // Only the first thing the radius-1 sphere hits is judged. A trigger or an object with
        // another tag above the ground makes this return false.
        if (Physics.SphereCast(origin, 1f, Vector3.down, out t, 50, layer))
        {
            if ((t.transform.tag == "Ground") || (t.transform.tag == "EnvBox"))
            {
                if (!t.collider.isTrigger)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static string ToHexStringRGB(this Color col)
    {
        return col.r.FloatToHex() + col.g.FloatToHex() + col.b.FloatToHex();
    }

    public static string FloatToHex(this float value)
    {
        // Components are expected in 0..1. The value is scaled and truncated, not rounded, so 0.5
        // gives 127, which is "7f". Values above 1 produce more than two digits.
        return ((int)(value * 255)).ToString("x2");
    }

    public static byte Byte(this bool b)
    {
        return b ? (byte)1 : (byte)0;
    }

    public static bool ByteToBool(this byte b)
    {
        // Any non-zero byte reads as true, which makes this the inverse of Byte for 0 and 1.
        return b == 0 ? false : true;
    }

    public static float To2Decimals(this float f)
    {
        // The float is widened to double, rounded, and narrowed back, so the result may still
        // print with more digits than two.
        return (float)System.Math.Round(f, 2);
    }

    public static Vector3 Above(this Transform _t, float amount = 1.0f)
    {
        Vector3 newvec = _t.position;
        // This is the world position raised by amount on the world Y axis, with no regard for the
        // transform's rotation.
        return new Vector3(newvec.x, _t.position.y + amount, _t.position.z);
    }

    public static Color SetAlpha(this Color _c, float _newA)
    {
        return new Color(_c.r, _c.g, _c.b, _newA);
    }

    public static Color MultiplyColorBy(this Color _c, float _mult)
    {
        // RGB is scaled without clamping and alpha is kept, so multipliers above 1 can push
        // components past 1.
        return new Color(_c.r * _mult, _c.g * _mult, _c.b * _mult, _c.a);
    }

    public static Vector3 Above(this Vector3 _t, float amount = 1.0f)
    {
        return new Vector3(_t.x, _t.y + amount, _t.z);
    }

    public static void TintParticleToColor(this ParticleSystem pS, Color newColor, bool useAlpha = false)
    {
        if (useAlpha)
        {
            // startColor sets the particle system's start colour. Without useAlpha, the system's
            // existing start alpha is kept and only RGB changes.
            pS.startColor = newColor;
        }
        else
        {
            Color clr = newColor;
            clr.a = pS.startColor.a;
            pS.startColor = clr;
        }
    }

    public static bool isContained(this Transform _t, Transform minPosLocator, Transform maxPosLocator)
    {
        return isContained(_t.position, minPosLocator, maxPosLocator);
    }

    public static bool isContained(Vector3 _pos, Transform minPosLocator, Transform maxPosLocator)
    {
        // The two locators may be placed in either order, because min and max are taken per axis.
        // The test covers only X and Z, with strict bounds, and height is ignored.
        float minX = Mathf.Min(minPosLocator.position.x, maxPosLocator.position.x);
        float maxX = Mathf.Max(minPosLocator.position.x, maxPosLocator.position.x);
        float minZ = Mathf.Min(minPosLocator.position.z, maxPosLocator.position.z);
        float maxZ = Mathf.Max(minPosLocator.position.z, maxPosLocator.position.z);
        return (_pos.x > minX && _pos.x < maxX && _pos.z > minZ && _pos.z < maxZ);
    }

    public static Vector3 Lerp(this Vector3 start, Vector3 end, float percent)
    {
        // This is unclamped, so percent outside 0..1 extrapolates. From (0,0,0) to (10,0,0) at
        // 0.25 it gives (2.5,0,0), and at 1.5 it gives (15,0,0).
        return (start + percent * (end - start));
    }

    public static Vector2 GetScreenPosition(this Camera c, Vector3 desiredPos, RectTransform ownerRectTransform)
    {
        if (ownerRectTransform == null)
        {
            return Vector2.zero;
        }
        Vector2 p = c.WorldToViewportPoint(desiredPos);
        // Viewport coordinates are scaled by the rect size and shifted so that the centre is the
        // origin, which assumes a centred pivot. With a size of (800,600) and a viewport point of
        // (0.75,0.5), the result is (200,0).
        return new Vector2(p.x * ownerRectTransform.sizeDelta.x - ownerRectTransform.sizeDelta.x * 0.5f, p.y * ownerRectTransform.sizeDelta.y - ownerRectTransform.sizeDelta.y * 0.5f);
    }

    public static Vector2 WorldToCanvasPosition(this RectTransform canvas, Camera c, Vector3 position)
    {
        //Vector position (percentage from 0 to 1) considering camera size.
        //For example (0,0) is lower left, middle is (0.5,0.5)
        Vector2 temp = c.WorldToViewportPoint(position);

        //Calculate position considering our percentage, using our canvas size
        //So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
        temp.x *= canvas.sizeDelta.x;
        temp.y *= canvas.sizeDelta.y;

        //The result is ready, but, this result is correct if canvas recttransform pivot is 0,0 - left lower corner.
        //But in reality its middle (0.5,0.5) by default, if it wasn't, we have to add it offset
        temp.x -= canvas.sizeDelta.x * canvas.pivot.x;
        temp.y -= canvas.sizeDelta.y * canvas.pivot.y;

        return temp;
    }

    public static YieldInstruction WaitForRealtimeSeconds(this MonoBehaviour _t, float delay)
    {
        if (_t != null)
        {
            // The returned Coroutine can be yielded from another coroutine to wait on it.
            // StartCoroutine needs the MonoBehaviour to be active, and a null component returns
            // null.
            return (_t.StartCoroutine(DoWaitForRealTime(delay)));
        }
        return null;
    }

    public static IEnumerator DoWaitForRealTime(float delay)
    {
        // Realtime is used so the wait still runs while timeScale is 0. The loop checks once per
        // frame, so it can overshoot by up to one frame, and a delay of zero or less ends at the
        // first step.
        float pauseEndTime = Time.realtimeSinceStartup + delay;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
    }

    /////// STRING EXTENSIONS

    public static string ColorToHex(this Color col)
    {
        // This gives six lowercase hex digits without a '#' and without alpha, which is why
        // ColorString prepends "#".
        return col.r.FloatToHex() + col.g.FloatToHex() + col.b.FloatToHex();
    }
    public static float ParseToFloat(this string parseString, float ifCant)
    {
        float parsed;
        // float.TryParse uses the current culture, so the decimal separator it expects depends on
        // the device settings.
        return float.TryParse(parseString, out parsed) ? parsed : ifCant;
    }

    public static Color HexToColor(this string hex)
    {
        // Both prefixes are stripped wherever they occur in the string. At least six hex
        // characters must remain.
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Only an exact length of 8 reads alpha, so a 7-character string keeps alpha at 255 and
        // ignores its last character.
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }
        // Color32 converts implicitly to Color by dividing by 255, so "#FF8000" becomes roughly
        // (1, 0.502, 0, 1).
        return new Color32(r, g, b, a);
    }

    public static string ColorString(this string _str, Color c)
    {
        return "<color=#" + c.ColorToHex() + ">" + _str + "</color>";
    }

    public static string ColorString(this object _str, Color c)
    {
        return "<color=#" + c.ColorToHex() + ">" + _str.ToString() + "</color>";
    }

    public static string ColorStringBool(this bool value, string truevalue = "TRUE", string falsevalue = "FALSE")
    {
        Color t = value == true ? Color.green : Color.red;
        return "<color=#" + t.ColorToHex() + ">" + (value == true ? truevalue : falsevalue) + "</color>";
    }

    public static string timerToString(this float t)
    {
        // With t=125.7, the minutes are Floor(2.095)=2 and the seconds are Floor(125.7)%60=5,
        // which gives "2:05". Minutes are not capped, so 3600 seconds shows "60:00".
        return string.Format("{0:#0}:{1:00}", Mathf.Floor(t / 60), (Mathf.Floor(t) % 60));
    }




    #region STRING EXTENSION FONCTIONNALITY

    //Colored text of string
    public static string Colored(this string s, Color c)
    {
        // Unlike ColorToHex, this includes alpha, giving eight hex digits.
        string hexColor = ColorUtility.ToHtmlStringRGBA(c);
        return "<color=#" + hexColor + ">" + s + "</color>";
    }

    public static bool IsInLayerMask(this GameObject obj, LayerMask layerMask)
    {
        // Layer numbers run from 0 to 31, so the shift yields a single bit. Layer 8 becomes 256
        // and is tested against the mask bits.
        int layerObj = 1 << obj.layer;
        if ((layerMask.value & layerObj) > 0) //Bitwise comparison
        {
            return true;
        }
        return false;
    }

    //check for format tags with unityEngine formating and format with rich text tags
    public static string SanitizeString(this string s)
    {
        // The [^>]* part lets any tag that merely begins with one of the listed names match, and
        // the content capture stops at the next '<'.
        string RichtextPattern = @"<(dev | dev |dev|dev|size|font|material|color|b|i)[^>]*>(?<content>[^<]*)";
        Regex SanitizePattern = new Regex(RichtextPattern, RegexOptions.IgnoreCase);

        string sanitized = s;
        Match match = SanitizePattern.Match(s);
        // Only the first match is used. "<b>Hi</b> there" returns "Hi", and the text after the
        // closing tag is dropped. A string without a matching tag comes back unchanged.
        if (match.Success)
        {
            sanitized = match.Groups["content"].Value;
        }
        return sanitized;
    }

    //Colored text with a color code
    public static string Colored(this string message, string colorCode)
    {
        // colorCode is inserted verbatim, so it must already be a valid rich-text colour such as a
        // '#'-prefixed hex value or a colour name.
        return "<color=" + colorCode + ">" + message + "</color>";
    }

    //... size
    public static string Sized(this object message, int size)
    {
        return String.Format("<size={0}>{1}</size>", size, message.ToString());
    }

    //...bold
    public static string Bold(this object message)
    {
        return String.Format("<b>{0}</b>", message.ToString());
    }

    //...italics
    public static string Italics(this object message)
    {
        return String.Format("<i>{0}</i>", message.ToString());
    }

    #endregion

    public static string Rainbow(this string message, bool blue = false)
    {
        // The early return checks only hexRainbow, yet the blue path indexes hexBlues, so both
        // palettes need entries when blue is used.
        if (CxLauncher.hexRainbow.Length < 1)
        {
            return message;
        }
        char[] messageArray = message.ToCharArray();
        var rainbowString = new StringBuilder();
        // Each character gets its own colour tag, with the palette cycled by index. With a 3-entry
        // palette, character 4 uses entry 1.
        for (int i = 0; i < messageArray.Length; i++)
        {
            if (blue)
            {
                rainbowString.Append(messageArray[i].ToString().Colored(CxLauncher.hexBlues[i % CxLauncher.hexBlues.Length]));
            }
            else
            {
                rainbowString.Append(messageArray[i].ToString().Colored(CxLauncher.hexRainbow[i % CxLauncher.hexRainbow.Length]));
            }
        }
        return rainbowString.ToString();
    }

    public static string ToCamelCase(this object value)
    {
        string finalstring = string.Empty;
        finalstring = value.ToString().Replace(" ", string.Empty);
        // Spaces are removed and only the first character is lowered, so "Hello World" becomes
        // "helloWorld". The value must contain at least one non-space character.
        finalstring = char.ToLower(finalstring[0]) + finalstring.Substring(1);
        return finalstring;
    }

    public static short EncodeToShort(this float value)
    {
        // This is fixed point with a step of 0.02, so 1.234 becomes 61.7, rounds to 62 and decodes
        // as 1.24. Inputs must stay within about ±655 to fit in a short.
        return (short)Mathf.Round(value * 50f);
    }

    public static float DecodeToFloat(this short value)
    {
        return value * 0.02f;
    }

    public static bool isNewerThan(this ushort testing, ushort against)
    {
        // This is a wrap-aware comparison: a gap of 32500 or less counts forward and a larger gap
        // is treated as wraparound. isNewerThan(5, 64000) is true, and equal values return false.
        return (testing > against && testing - against <= 32500) || (against > testing && against - testing > 32500);
    }

    public static ushort GetNextID(this ushort __packid)
    {
        // IDs run from 1 to 65001, after which they wrap to 1, so 0 is never produced. 65000 gives
        // 65001, and 65001 gives 1.
        return __packid <= 65000 ? (ushort)(__packid + 1) : (ushort)1;
    }

    public static void Clear(this StringBuilder sb, bool wipeout = false)
    {
        // Setting Length to zero empties the builder but keeps its allocated capacity for reuse.
        sb.Length = 0;
    }

    public static CPlayerManager GetPlayer(this Transform t)
    {
        // This is a linear scan that returns the first player whose root transform is t, or null.
        for (int i = 0; i < CPlayerManager.playersList.Count; i++)
        {
            if (CPlayerManager.playersList[i].transform == t)
            {
                return CPlayerManager.playersList[i];
            }
        }
        return null;
    }
    public static CPlayerManager GetPlayer(this ulong t)
    {
        for (int i = 0; i < CPlayerManager.playersList.Count; i++)
        {
            // Players without a Steam ID are skipped, so their default ID value can never match.
            if ((CPlayerManager.playersList[i].HasSteamId) && (CPlayerManager.playersList[i].playerSteamID == t))
            {
                return CPlayerManager.playersList[i];
            }
        }
        return null;
    }
    public static CPlayerManager GetPlayer(this int t)
    {
        for (int i = 0; i < CPlayerManager.playersList.Count; i++)
        {
            // The int is matched against each player's Photon view ID, not against a list index.
            if (CPlayerManager.playersList[i].photonView.viewID == t)
            {
                return CPlayerManager.playersList[i];
            }
        }
        return null;
    }

    public static bool isDev(this ulong t)
    {
        return (t == CxLauncher.DevID);
    }

    public static bool isSpecialRainbow(this ulong t)
    {
        return (CxLauncher.RainbowIDs.Contains(t));
    }

    public static bool isSpecialBlue(this ulong t)
    {
        return CxLauncher.BlueIDs.Contains(t);
    }

    public static bool IsVisibleFrom(this Renderer renderer, Camera camera, bool LOS = false)
    {
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        // The test uses the renderer's axis-aligned bounds, so a partly visible or merely
        // overlapping box counts as in view.
        bool inFrust = GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
        if (LOS)
        {
            // The line-of-sight ray is cast only when the bounds pass the frustum test; otherwise
            // false comes back without a raycast.
            if (inFrust)
            {
                Vector3 dir = camera.transform.position - renderer.transform.position;
                // The ray ends at the camera and has no mask, so any collider between the two
                // blocks it, including one on the renderer itself.
                return (!Physics.Raycast(renderer.transform.position, dir, dir.magnitude));
            }
        }
        return inFrust;
    }

    public static string MakeSenseOfState(this ClientState cState)
    {
        switch (cState)
        {
            // Only the listed states get custom labels; any other state falls through to its enum
            // name.
            case ClientState.PeerCreated:
                return "Box folded";
            case ClientState.Queued:
                return "In the postal queue";
            case ClientState.Authenticated:
                return "Boxing in...";
            case ClientState.JoinedLobby:
                return "Cardboard Connected";
            case ClientState.DisconnectingFromMasterserver:
                return "Disconnecting from Master Server";
            case ClientState.ConnectingToGameserver:
                return "Connecting to Game Server";
            case ClientState.ConnectedToGameserver:
                return "Connected to Game Server";
            case ClientState.DisconnectingFromGameserver:
                return "Disconnecting from Game Server";
            case ClientState.ConnectingToMasterserver:
                return "Connecting to Master Server";
            case ClientState.QueuedComingFromGameserver:
                return "Queued Coming from Game Server";
            case ClientState.ConnectedToMaster:
                return "Connected to Master";
            case ClientState.ConnectingToNameServer:
                return "Connecting to Regional Server";
            case ClientState.ConnectedToNameServer:
                return "Connected to Regional Server";
            case ClientState.DisconnectingFromNameServer:
                return "Disconnecting from Regional Server";
            default:
                return cState.ToString();
        }
    }

    public static void SetAlphaBasedOnToggle(this Toggle t, Color mColor, float alphaOn = 1, float alphaOff = 0.25f)
    {
        // The colour's RGB comes from mColor every time, and only alpha depends on isOn, so any
        // earlier tint on the graphic is replaced.
        t.targetGraphic.color = (!t.isOn) ? mColor.SetAlpha(alphaOff) : mColor.SetAlpha(alphaOn);
    }

    public static void MakeEqual(this Transform t, Transform makeLikeThis)
    {
        // Position and rotation are copied in world space, but scale is copied as localScale, so
        // world sizes still differ under parents with different scales.
        t.position = makeLikeThis.position;
        t.rotation = makeLikeThis.rotation;
        t.localScale = makeLikeThis.localScale;
    }

    public static string ByteArrayToString(this byte[] ba)
    {
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
        {
            // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff".
            hex.AppendFormat("{0:x2}", b);
        }
        return hex.ToString();
    }

    //Anything that's not a helper returns nothing
    public static TransformHelperType GetTransformToolType(this Transform t)
    {
        // This is a linear scan over the shared helper registry that matches on the helper's own
        // transform.
        for (int i = 0; i < TransformToolHelper.mHelpers.Count; i++)
        {
            if (TransformToolHelper.mHelpers[i].transform == t)
            {
                return TransformToolHelper.mHelpers[i].helperType;
            }
        }
        return TransformHelperType.None;
    }
    public static TransformToolHelper GetTransformToolHelper(this Transform t)
    {
        // This uses the same scan as GetTransformToolType but returns the helper component itself,
        // or null when none matches.
        for (int i = 0; i < TransformToolHelper.mHelpers.Count; i++)
        {
            if (TransformToolHelper.mHelpers[i].transform == t)
            {
                return TransformToolHelper.mHelpers[i];
            }
        }
        return null;
    }

}

/// <summary>
/// Awake copies this object's Y into a shared static ceiling or floor. The ground probes in Get
/// clamp their casts to highest.
/// </summary>
public class HighestPoint : MonoBehaviour
{
    public static HighestPoint instance;
    /// <summary>
    /// These default values hold until an instance wakes, and they are not reset when that instance
    /// is destroyed.
    /// </summary>
    public static float highest = 7f;
    public static float lowest = -25f;

    public bool highestPoint = true;
    void Awake()
    {
        // When several instances exist, the last one to run Awake sets the value for its role.
        instance = this;

        if (highestPoint)
        {
            highest = transform.position.y;
        }
        else
        {
            lowest = transform.position.y;
        }
    }
}
