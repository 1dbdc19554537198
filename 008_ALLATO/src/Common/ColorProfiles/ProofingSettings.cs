namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// What color management for proofing uses: the proof profile and its rendering intent.
    /// </summary>
    public class ProofingSettings
    {
        public ProofingSettings(OutputColorProfile argProofProfile, RenderingIntentEnum argRenderingIntent)
        {
            ProofProfile = argProofProfile;
            RenderingIntent = argRenderingIntent;
        }

        public OutputColorProfile ProofProfile { get; }

        public RenderingIntentEnum RenderingIntent { get; }
    }
}
