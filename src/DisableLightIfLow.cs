/*
 * Switches a Light on or off by quality level: each enabled instance joins a static list and
 * applies the rule when enabled, and UpdateAllLights reapplies it to every registered instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableLightIfLow : MonoBehaviour
{
    public static List<DisableLightIfLow> lightsToDisable = new List<DisableLightIfLow>();
    public Light light;

    void Awake()
    {
        light = GetComponent<Light>();
    }

    void OnEnable()
    {
        if ( !lightsToDisable.Contains( this ) )
        {
            lightsToDisable.Add( this );
        }
        SetLightStuff();
    }

    void OnDisable()
    {
        if ( lightsToDisable.Contains( this ) )
        {
            lightsToDisable.Remove( this );
        }
    }

    public void SetLightStuff()
    {
        // Quality levels 0 and 1 switch the light off; level 2 and above switch it on.
        light.enabled = QualitySettings.GetQualityLevel() > 1;
    }

    public static void UpdateAllLights()
    {
        for ( int i = lightsToDisable.Count - 1; i >= 0; i-- )
        {
            lightsToDisable[i].SetLightStuff();
        }
    }
}
