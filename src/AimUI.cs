/*
 * Drives a crosshair image whose fill shows an aim amount, reached by static callers through the
 * instance set in Start. SetAimAmount ignores calls without an instance or image, or with an
 * unchanged amount, and below 0.99 fill shows reloadingColor at four times scale, otherwise
 * fullColor at normal scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AimUI : MonoBehaviour
{
    public static AimUI instance;
    public static float lastAimAmount = 0;

    public Image aimView;

    public Color reloadingColor;
    public Color fullColor;

    void Start()
    {
        instance = this;

        // Applies an amount set before this instance existed; it stays the last amount shown.
        if(aimView != null) {
            aimView.fillAmount = lastAimAmount;
        }
    }

    public static void SetAimAmount(float amount) {   
        // lastAimAmount changes only when this guard passes, so calls made before Start are
        // dropped.
        if(instance != null && instance.aimView != null && amount != lastAimAmount) {
            lastAimAmount = amount;

            // Small steps are not drawn: with fill 0.5 and amount 0.505, lastAimAmount becomes
            // 0.505 but the image keeps 0.5.
            if(Mathf.Abs(instance.aimView.fillAmount - amount) > 0.01f) {
                instance.aimView.fillAmount = amount;

                if(instance.aimView.fillAmount < 0.99f) {
                    instance.aimView.color = instance.reloadingColor;
                    instance.aimView.transform.localScale = Vector3.one * 4f;
                }
                else {
                    instance.aimView.color = instance.fullColor;
                    instance.aimView.transform.localScale = Vector3.one * 1f;
                }
            }
        }
    }
}
