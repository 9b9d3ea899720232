/*
 * Bindable theme entry holding a background image, an opacity, a current name and a name. Each
 * setter stores the new value and raises PropertyChanged with the property name, but only when the
 * value differs.
 */
using System.ComponentModel;

namespace CyveNor.SocialReader
{
  public class ThemeItemViewModel : INotifyPropertyChanged
  {
    private void NotifyPropertyChanged(string propertyName)
    {
      // Subscribers are checked first, because invoking a null event would throw.
      if (null != PropertyChanged)
      {//raise INotifyPropertyChanog event 
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    string _backgroundImage;
    public string BackgroundImage
    {
      get { return this._backgroundImage; }
      set
      {
        if (value != this._backgroundImage)
        {
          this._backgroundImage = value;
          // These name strings must match the property names exactly, or bindings will not see the
          // update.
          this.NotifyPropertyChanged("BackgroundImage");
        }
      }
    }

    double _backgroundOpacity;
    public double BackgroundOpacity
    {
      get { return this._backgroundOpacity; }
      set
      {
        // Opacity uses exact double comparison, so even a tiny difference counts as a change.
        if (value != this._backgroundOpacity)
        {
          this._backgroundOpacity = value;
          this.NotifyPropertyChanged("BackgroundOpacity");
        }
      }
    }

    string _currentName;
    public string CurrentName
    {
      get { return this._currentName; }
      set
      {
        // CurrentName and Name are separate fields; setting one never notifies the other.
        if (value != this._currentName)
        {
          this._currentName = value;
          this.NotifyPropertyChanged("CurrentName");
        }
      }
    }

    string _name;
    public string Name
    {
      get { return this._name; }
      set
      {
        if (value != this._name)
        {
          this._name = value;
          this.NotifyPropertyChanged("Name");
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
