/*
 * Base view model for reader pages over a repository type. It takes ad ids, trial state and the
 * app title from the repository, and tracks application bar visibility with change notification.
 * Its protected helpers raise events that the view handles to enable, hide, show or rename
 * application bar items by name. Configuration is read once from the application resources when
 * the view model is built.
 */
namespace CyveNor.SocialReader.Pages
{
  using System;
  using System.Windows;
  using CyveNor.BaseClasses;
  using CyveNor.Interfaces;

  public class SocialReaderViewModelBase<TSocialRepository> : TypedViewModelBase<TSocialRepository>, IApplicationBarViewModel where TSocialRepository : IRepository
  {
    public event EventHandler<DualParameterEventArgs<string, bool>> EnableApplicationBarItemByName;

    public event EventHandler<ParameterEventArgs<string>> HideApplicationBarItemByName;

    public event EventHandler<ParameterEventArgs<string>> ShowApplicationBarItemByName;

    public event EventHandler<TripleParameterEventArgs<string, string, string>> UpdateApplicationBarItemByName;

    public SocialReaderViewModelBase(TSocialRepository repository)
      : base(repository)
    {
      // The field is set directly, so no PropertyChanged is raised during construction.
      this.applicationBarVisibility = Visibility.Collapsed;

      // Expose the Configuration from the resource dictionary on every page.  Views are able to bind to the 
      // Configuration on their own.  
      this.Configuration = Application.Current.Resources["Configuration"] as ReaderConfiguration;
    }

    public System.Guid AdGacAppId
    {
      get { return this.Repository.AdGacAppId; }
    }

    public string AdUnitId
    {
      get { return this.Repository.AdUnitId; }
    }

    /// <summary>
    /// This is virtual so derived pages can hide ads; the base always shows them.
    /// </summary>
    public virtual Visibility AdsVisibility
    {
      get { return Visibility.Visible; }
    }

    Visibility applicationBarVisibility;
    public Visibility ApplicationBarVisibility
    {
      get { return this.applicationBarVisibility; }
      set
      {
        // The value is compared first, so bindings are notified only on a real change.
        if (this.ApplicationBarVisibility != value)
        {
          this.applicationBarVisibility = value;
          this.RaisePropertyChanged(() => this.ApplicationBarVisibility);
        }
      }
    }

    public virtual string ApplicationTitle
    {
      get { return Utilities.ApplicationTitle.ToString(); }
    }

    public ReaderConfiguration Configuration { get; private set; }

    public override bool IsInTrialMode
    {
      get { return this.Repository.IsInTrialMode; }
    }

    protected void ChangeApplicationBarItem(string oldName, string newName, string newIcon)
    {
      // Values are passed as an object array in the order old name, new name, new icon.
      Utilities.SafeRaise(this.UpdateApplicationBarItemByName, this, new object[] { oldName, newName, newIcon });
    }

    protected void HideApplicationBarItem(string name)
    {
      Utilities.SafeRaise(this.HideApplicationBarItemByName, this, name);
    }

    protected void ShowApplicationBarItem(string name)
    {
      Utilities.SafeRaise(this.ShowApplicationBarItemByName, this, name);
    }

    protected void ToggleApplicationBarIsEnabled(string name, bool isEnabled)
    {
      // Values are passed as an object array in the order item name, then enabled flag.
      Utilities.SafeRaise(this.EnableApplicationBarItemByName, this, new object[] { name, isEnabled });
    }
  }
}
