/*
 * Declares events for hiding, or showing at an optional index, named panorama or pivot items.
 */
using System;

namespace CyveNor.Interfaces
{
    public interface IPanoramaOrPivotViewModel
    {
        event EventHandler<ParameterEventArgs<string>> HidePanoramaOrPivotItem;
        event EventHandler<DualParameterEventArgs<string, int?>> ShowPanoramaOrPivotItem;

        string ControlName { get; }
    }
}
