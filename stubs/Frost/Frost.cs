// Stand-in for Blackfire Studio's Frost screen effect: a plain stand-in holding how much of the screen the
// frost covers; nothing is drawn.
using UnityEngine;

namespace BlackfireStudio
{
    public class Frost : MonoBehaviour
    {
        public float coverage;
    }
}
