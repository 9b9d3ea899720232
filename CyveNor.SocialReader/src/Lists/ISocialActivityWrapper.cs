/*
 * Pairs an activity with per-item Visibility values for full, limited and trial-over modes, for
 * view binding.
 */
#region

using System.Windows;

#endregion

namespace CyveNor.SocialReader.Lists
{
    public interface ISocialActivityWrapper
    {
        Visibility FullFunctionalityVisibility { get; set; }
        Visibility LimitedFunctionalityVisibility { get; set; }
        SocialActivity SocialActivity { get; set; }
        Visibility TrialModeOverVisibility { get; set; }
    }
}
