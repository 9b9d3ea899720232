/*
 * Named list described by a set of filters over activities.
 */
#region

using System.Collections.Generic;
using CyveNor.SocialReader.Lists.Filters;

#endregion

namespace CyveNor.SocialReader.Lists
{
    public interface IReaderList
    {
        List<IListFilter> Filters { get; }
        string ListName { get; set; }
    }
}
