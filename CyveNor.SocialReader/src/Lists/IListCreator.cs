/*
 * Creates activity lists using the given repository.
 */
namespace CyveNor.SocialReader.Lists
{
    public interface IListCreator
    {
        void CreateActivityLists(IRepository repository);
    }
}
