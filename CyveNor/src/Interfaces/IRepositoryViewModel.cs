/*
 * Exposes a view model's repository, typed to the IBaseRepository implementation it uses.
 */
namespace CyveNor.Interfaces
{
    public interface IRepositoryViewModel<TRepository> where TRepository : IBaseRepository
    {
        TRepository Repository { get; }
    }
}
