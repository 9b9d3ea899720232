/*
 * Modes matching the repository's full, limited and trial-expired states, or Disabled.
 */
namespace CyveNor.SocialReader
{
    public enum TestModeOptions
    {
        Disabled,
        Full,
        Limited,
        TrialExpired,
    }
}
