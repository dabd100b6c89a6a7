/*
 * Each Space press runs 100 random draws, counts those under percentChance, and logs that batch's
 * count with a running total kept across presses.
 */
using UnityEngine;

public class TestBoxPercent : MonoBehaviour
{
    private int totalBoxes = 0;
    public float percentChance = 0.01f;

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space)) {
            RunSimulation();
        }   
    }

    private void RunSimulation() {
        var numEncounterBox = 0;

        for(var i = 0; i < 100; ++i) {
            // Random.value lies between 0 and 1, so 0.01 gives about one success per 100 draws.
            if(UnityEngine.Random.value < percentChance) {
                numEncounterBox += 1;
            }
        }

        totalBoxes += numEncounterBox;
                
        Debug.Log(Get.ColorString(numEncounterBox, numEncounterBox > 0 ? Color.cyan : Color.red) + " obtained from 100 kills at " + Get.ColorString(percentChance, Color.green) + "% / Total so far: " + Get.ColorString(totalBoxes, Color.white));
    }
}
