// Stand-in for the Post Processing Stack v1 (UnityEngine.PostProcessing): a plain stand-in. The profile holds
// which effects are on; nothing is drawn.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : Object
    {
        public PostProcessingModel ambientOcclusion = new PostProcessingModel();
        public PostProcessingModel bloom = new PostProcessingModel();
        public PostProcessingModel antialiasing = new PostProcessingModel();
    }

    public class PostProcessingModel
    {
        public bool enabled;
    }
}
