namespace CyveNor.Interfaces
{
    /// <summary>
    /// Marks a class as a repository that locators create and view models are typed on.
    /// </summary>
    public interface IBaseRepository
    {
    }
}
