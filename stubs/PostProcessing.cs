// Stand-in for the post-processing stack v1 (UnityEngine.PostProcessing): the profile's models and
// settings as plain data. Nothing is rendered.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : Object
    {
        public VignetteModel vignette = new VignetteModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    public class VignetteModel
    {
        public bool enabled;
        public Settings settings;

        public struct Settings
        {
            public float intensity;
        }
    }

    /// <summary>
    /// Unlike the real post-processing models, which all get an enabled switch from a shared base
    /// class, only the vignette model has one in this stub.
    /// </summary>
    public class BloomModel
    {
        public Settings settings;

        public struct BloomSettings
        {
            public float intensity;
        }

        public struct Settings
        {
            public BloomSettings bloom;
        }
    }

    public class ColorGradingModel
    {
        public Settings settings;

        public struct BasicSettings
        {
            public float temperature, hueShift, postExposure, saturation;
        }

        public struct TonemappingSettings
        {
            public float neutralBlackIn;
        }

        public struct Settings
        {
            public BasicSettings basic;
            public TonemappingSettings tonemapping;
        }
    }
}
