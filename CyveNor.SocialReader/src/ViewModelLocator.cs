/*
 * Chooses the repository at construction: a design-time one when running inside a design tool,
 * otherwise the runtime one. The factory methods are virtual, so subclasses can supply their own
 * repositories.
 */
namespace CyveNor.SocialReader
{
  using System.ComponentModel;
  using CyveNor.BaseClasses;
  using CyveNor.Interfaces;

  public class ViewModelLocator : LocatorBase
  {
    public ViewModelLocator()
    {
      if (DesignerProperties.IsInDesignTool)
      {
        this.Repository = this.CreateDesignTimeRepository();
      }
      else
      {
        this.Repository = this.CreateRunTimeRepository();
      }
    }

    public ReaderConfiguration Configuration
    {
      // Configuration lives on the repository; the locator only forwards gets and sets through an
      // IRepository cast.
      get { return (this.Repository as IRepository).Configuration; }
      set { (this.Repository as IRepository).Configuration = value; }
    }

    protected virtual IRepository CreateDesignTimeRepository()
    {
      return new DesignTimeRepository();
    }

    protected virtual IRepository CreateRunTimeRepository()
    {
      return new RunTimeRepository();
    }
  }
}
