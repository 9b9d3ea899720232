/*
 * Groups the rows of one keyboard layout under a LayoutId and reports its size. Height adds up
 * every row's Height, while Width is taken from the first row alone and reads 0 when there are no
 * rows.
 */
using System.Collections.Generic;
using System.ComponentModel;
namespace CyveNor.Arabic.Controls
{
    /// <summary>
    ///   Keyboard layout that is a collection of rows
    /// </summary>
    internal class KeyboardLayout:INotifyPropertyChanged
    {
        internal KeyboardLayout(LayoutId Id, IList<KeyRow> keyRows)
        {
            this.Id = Id;
            KeyRows = keyRows;
        }

        /// <summary>
        /// Rows stack vertically, so four rows of height 70 give 280; a row with no keys adds 0.
        /// </summary>
        public double Height
        {
            get
            {
                double height = 0;
                foreach (var row in KeyRows)
                {
                    height += row.Height;
                }
                return height;
            }
        }

        public LayoutId Id { get; private set; }

        internal IList<KeyRow> KeyRows { get; private set; }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        public double Width
        {
            get
            {
                if (KeyRows != null && KeyRows.Count > 0)
                {
                    return KeyRows[0].Width;
                }
                return 0;
            }
        }
        private void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Forwards the flag to every row. Rows only recompute key sizes and their own Width when
        /// it is true, so a false call changes nothing here.
        /// </summary>
        public void Update(bool orientationChanged)
        {
            foreach (var row in KeyRows)
            {
                row.Update(orientationChanged);
            }
        }
    }
}
