// The scene builders and prefab templates: what each scene holds, and no more.
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene("Loader", Loader);
        }

        static void Loader()
        {
        }
    }
}
