/*
 * Default IReaderList; ContentProperty lets XAML nest filter elements directly inside a
 * ReaderList.
 */
#region

using System.Collections.Generic;
using System.Windows.Markup;
using CyveNor.SocialReader.Lists.Filters;

#endregion

namespace CyveNor.SocialReader.Lists
{
    [ContentProperty("Filters")]
    public class ReaderList : IReaderList
    {
        public ReaderList()
        {
            // Created here because the setter is private; XAML adds filters into this list.
            Filters = new List<IListFilter>();
        }

        public List<IListFilter> Filters { get; private set; }
        public string ListName { get; set; }
    }
}
