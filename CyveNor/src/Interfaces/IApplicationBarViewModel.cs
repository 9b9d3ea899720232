/*
 * Declares the events a view model raises so its view can enable, hide, show or update application
 * bar items by name, plus the bar's visibility.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace CyveNor.Interfaces
{
    public interface IApplicationBarViewModel : INotifyPropertyChanged
    {
        event EventHandler<DualParameterEventArgs<string, bool>> EnableApplicationBarItemByName;
        event EventHandler<ParameterEventArgs<string>> HideApplicationBarItemByName;
        event EventHandler<ParameterEventArgs<string>> ShowApplicationBarItemByName;
        event EventHandler<TripleParameterEventArgs<string, string, string>> UpdateApplicationBarItemByName;

        Visibility ApplicationBarVisibility { get; set; }
    }
}
