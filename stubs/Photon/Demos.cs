// Stand-in for Photon's networking (PUN classic): the parts of PUN's demos that the game imports. LoaderAnime, the
// connecting spinner, only holds whether it runs; the game uses nothing from DemoAnimator.
using UnityEngine;

namespace ExitGames.Demos.DemoPunVoice
{
    public class LoaderAnime : MonoBehaviour
    {
        bool running;

        public void StartLoaderAnimation() { running = true; }
        public void StopLoaderAnimation() { running = false; }
    }
}

namespace ExitGames.Demos.DemoAnimator
{
}
