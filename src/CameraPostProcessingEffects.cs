/*
 * Drives a post-processing profile from game state. Start caches the profile of the
 * PostProcessingBehaviour on the same object, and the public methods rewrite vignette, bloom and
 * colour-grading settings for in-game, paused, resuming and explosion looks. Update applies the
 * explosion grading every frame. It uses the firework's explosion progress while the player is
 * exploded or exploding, and the neutral value 1 otherwise. Every method does nothing when no
 * profile was found.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CameraPostProcessingEffects : MonoBehaviour {

    public GameController gameController;

    /// <summary>
    /// Stays null when no PostProcessingBehaviour is attached, which turns every effect method into
    /// a no-op.
    /// </summary>
    private PostProcessingProfile postProcessingProfile;

    /// <summary>
    /// Bloom intensity used in game; ResumingPostProcessing scales it down to zero as percentage
    /// reaches 1.
    /// </summary>
    public float bloomMaxIntensity = 0.25f;

    public const float MIN_POST_PROCESSING_TEMEPRATURE = 0.0f;
    public const float MAX_POST_PROCESSING_TEMEPRATURE = 40.0f;
    public const float POST_PROCESSING_TEMPERATURE_BIAS = 0.025f;
    public const float POST_PROCESSING_TEMPERATURE_MULTIP = 40.0f;

    void Start () {
		PostProcessingBehaviour postProcessingBehaviour = GetComponent<PostProcessingBehaviour>();
		if (postProcessingBehaviour != null)
		{
			postProcessingProfile = postProcessingBehaviour.profile;
		}
    }

    public void InGamePostProcessing()
    {
        if (postProcessingProfile != null)
        {
			VignetteModel.Settings vignette = postProcessingProfile.vignette.settings;
			vignette.intensity = 0f;
			postProcessingProfile.vignette.settings = vignette;
			postProcessingProfile.vignette.enabled = false;

			BloomModel.Settings bloom = postProcessingProfile.bloom.settings;
			bloom.bloom.intensity = bloomMaxIntensity;
			postProcessingProfile.bloom.settings = bloom;

			ColorGradingModel.Settings colorGrading = postProcessingProfile.colorGrading.settings;
			if (gameController != null)
			{
				// The target temperature maps the firework charge 0..1 onto 0..40, so a charge of
				// 0.5 gives 20; without a firework in game the target is 0. The current value is
				// moved toward it through MusicController.SmoothValue, using the bias and maximum
				// constants.
				colorGrading.basic.temperature = MusicController.SmoothValue(colorGrading.basic.temperature, Mathf.Lerp(MIN_POST_PROCESSING_TEMEPRATURE, MAX_POST_PROCESSING_TEMEPRATURE, GameElement.gotFireworkInGame ? Firework.chargedPercentage : 0f), POST_PROCESSING_TEMPERATURE_BIAS, MAX_POST_PROCESSING_TEMEPRATURE);            
				colorGrading.tonemapping.neutralBlackIn = 0f;
			}
			postProcessingProfile.colorGrading.settings = colorGrading;
		}
    }

    public void PausePostProcesing()
    {
        if (postProcessingProfile != null)
        {
			VignetteModel.Settings vignette = postProcessingProfile.vignette.settings;
			vignette.intensity = 1f;
			postProcessingProfile.vignette.settings = vignette;
			postProcessingProfile.vignette.enabled = true;

			BloomModel.Settings bloom = postProcessingProfile.bloom.settings;
			bloom.bloom.intensity = 0f;
			postProcessingProfile.bloom.settings = bloom;

			ColorGradingModel.Settings colorGrading = postProcessingProfile.colorGrading.settings;
			colorGrading.tonemapping.neutralBlackIn = 0.1f;
			postProcessingProfile.colorGrading.settings = colorGrading;
		}
    }

    /// <summary>
    /// Blends between the in-game and paused looks. Percentage 1 matches PausePostProcesing, and 0
    /// gives zero vignette, full bloom and zero black-in. With 0.5 and the default bloom of 0.25,
    /// vignette is 0.5, bloom 0.125 and black-in 0.05. Values outside 0..1 are not clamped.
    /// </summary>
    public void ResumingPostProcessing(float percentage)
    {
        if (postProcessingProfile != null)
        {
            VignetteModel.Settings vignette = postProcessingProfile.vignette.settings;
            vignette.intensity = percentage;
            postProcessingProfile.vignette.settings = vignette;
            postProcessingProfile.vignette.enabled = true;

            BloomModel.Settings bloom = postProcessingProfile.bloom.settings;
            bloom.bloom.intensity = bloomMaxIntensity * (1f - percentage);
            postProcessingProfile.bloom.settings = bloom;

            ColorGradingModel.Settings colorGrading = postProcessingProfile.colorGrading.settings;
            colorGrading.tonemapping.neutralBlackIn = 0.1f * percentage;
            postProcessingProfile.colorGrading.settings = colorGrading;
        }
    }

    /// <summary>
    /// Percentage 1 gives hue shift 0, post exposure 0 and saturation 1.2. For 0.25: hue 90,
    /// exposure 3.75, saturation Lerp(1.2, 2.0, 0.5) = 1.6. For 0.75 the hue of 270 wraps to -90,
    /// exposure is 1.25 and saturation is again 1.6. Saturation peaks at 2.0 when percentage is
    /// 0.5.
    /// </summary>
    public void ExplositionPostProcessing(float percentage)
    {
        if (postProcessingProfile != null)
        {
            ColorGradingModel.Settings colorGrading = postProcessingProfile.colorGrading.settings;
            float hueShift = percentage * 360f;
            // Wraps the upper half so the hue shift stays within -180 up to but not including 180.
            if (hueShift >= 180f)
            {
                hueShift -= 360f;
            }
            colorGrading.basic.hueShift = hueShift;

            float postExposure = 1f - percentage;
            colorGrading.basic.postExposure = postExposure * 5.0f;

            colorGrading.basic.saturation = Mathf.Lerp(1.2f, 2.0f, 2.0f * (percentage >= 0.5f ? 1f - percentage : percentage));
            postProcessingProfile.colorGrading.settings = colorGrading;
        }
    }

	void Update () 
    {
		if(gameController != null)
        {
            if(gameController.GetIsPlayerExplodedOrExploding() == true)
            {
                ExplositionPostProcessing(Firework.explosionPercentage);
            } else
            {
                ExplositionPostProcessing(1f);                
            }
        }
	}
}
