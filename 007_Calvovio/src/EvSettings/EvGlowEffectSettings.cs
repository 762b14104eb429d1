namespace Calvovio.EvSettings
{
    /// <summary>
    /// All those values are defaults
    /// </summary>
    public class EvGlowEffectSettings : EvSettings
    {
        /// <summary>
        /// Field initialisers are the defaults; XmlSerializer keeps them for elements missing from
        /// a loaded file.
        /// </summary>
        public bool USE_WHITE_EFFECT = false;

        /// <summary>
        /// scene brightness threshold
        /// </summary>
        public float THRESHOLD = 0.5f;

        /// <summary>
        /// gaussian blur may use correction pass if value is too high we can see degradation
        /// valid values are [0;n]
        /// </summary>
        public float GAUSSIAN_THETA = 3.699998f;

        /// <summary>
        /// scene intensity
        /// </summary>
        public float GLOW_INTENSITY = 0.6f;

        /// <summary>
        /// blur intensity
        /// </summary>
        public float BASE_INTENSITY = 1f;

        /// <summary>
        /// scene saturation
        /// </summary>
        public float GLOW_SATURATION = 1f;

        /// <summary>
        /// blur image saturation
        /// </summary>
        public float BASE_SATURATION = 1f;
    }
}
