/*
 * Shows the local player's ammo as current over max, with the max drawn smaller, plus a fill image
 * animated with DOTween. Static callers use the instance set in Start. Start shows a full clip
 * from the player's maxAmmo, or 3 with no player. SetAmmoText redraws only on a change or when
 * forced, falling back to a max of 10 with no player. It hides the display when the max is zero,
 * marks zero ammo in red and tweens the fill to the new ratio.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WhatTheBox
{
    public class AmmoUI : MonoBehaviour
    {
        public TextMeshProUGUI tmpText;
        public static AmmoUI instance;
        public static int lastAmmo = 4;

        public Image imageIndicator;

        void Start()
        {
            instance = this;

            int maxAmmo = 3;

            if(CPlayerManager.myPlayer != null) {
                maxAmmo = (int) CPlayerManager.myPlayer.maxAmmo;
            }

            if(tmpText != null) {
                tmpText.text = maxAmmo + "<size=7>/" + maxAmmo + "</size>";
                // lastAmmo is updated only when the text exists.
                lastAmmo = maxAmmo;

                if(instance.imageIndicator) {
                    instance.imageIndicator.fillAmount = 1f;
                }
            }
        }

        public static void SetAmmoText(int amount, bool force = false) {   
            if(instance != null) {
                // force redraws with an unchanged amount, so a changed maxAmmo still reaches the
                // display.
                if(amount != lastAmmo || force) {
                    var maxAmmo = 10;

                    if(CPlayerManager.myPlayer != null) {
                        maxAmmo = (int) CPlayerManager.myPlayer.maxAmmo;
                    }

                    lastAmmo = amount;

                    // The whole condition is true exactly when maxAmmo is zero.
                    if((amount == 0 && maxAmmo == 0) || (maxAmmo == 0)) {
                        if(instance.tmpText != null) {
                            instance.tmpText.text = string.Empty;
                        }

                        if(instance.imageIndicator && instance.imageIndicator.enabled) {
                            instance.imageIndicator.enabled = false;
                        }

                        return;
                    }

                    if(instance.tmpText != null) {
                        instance.tmpText.text = (amount == 0 ? "<color=red>" : string.Empty) + amount + (amount == 0 ? "</color>" : string.Empty) + "<size=7>/" + maxAmmo + "</size>";
                    }

                    // Stopping the running fill tween keeps two tweens from driving the image at
                    // once.
                    instance.imageIndicator.DOKill();

                    // With no player the fill is left as is, so the fallback max of 10 affects
                    // only the text.
                    if(instance.imageIndicator != null && CPlayerManager.myPlayer != null) {
                        // A max of zero earlier disabled the indicator.
                        instance.imageIndicator.enabled = true;
                        if(amount == 0) {
                        instance.imageIndicator.DOFillAmount(0f, 0.25f);
                        }
                        else {
                            // For example, 2 rounds of a maxAmmo of 4 tween the fill to 0.5 over
                            // 0.25 seconds; the cast drops a fractional max, so 4.5 counts as 4.
                            instance.imageIndicator.DOFillAmount((1f * amount) / (1f * (int) CPlayerManager.myPlayer.maxAmmo), 0.25f);
                        }
                    }
                }
            }
        }
    }
}
