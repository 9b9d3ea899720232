using System.Collections.Generic;
using System.ComponentModel;
namespace CyveNor.Arabic.Controls
{
    /// <summary>
    ///   The row contains of collection of keys. While the row will automatically tell its height
    ///   since it is the maximum of all its keys heights the width must be calculated using the
    ///   row's update method
    /// </summary>
    internal class KeyRow : INotifyPropertyChanged
    {
        private double _width;
        internal KeyRow()
        {
            Keys = new List<KeyboardKey>();
        }

        /// <summary>
        /// Takes the first key's height on the assumption that every key in the row has the same
        /// height; an empty row has height 0.
        /// </summary>
        internal double Height
        {
            get
            {
                if (Keys.Count > 0)
                {
                    return Keys[0].Height;
                }
                return 0;
            }
        }

        internal IList<KeyboardKey> Keys { get; private set; }

        /// <summary>
        /// Only valid after Update has run with orientationChanged true; before that it stays 0.
        /// </summary>
        internal double Width
        {
            get { return _width; }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        private void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Does nothing unless the orientation changed, so the stored width is recalculated only on
        /// that path.
        /// </summary>
        internal void Update(bool orientationChanged)
        {
            if (orientationChanged)
            {
                // The sum starts again from zero so that widths from the previous orientation are
                // not added in.
                _width = 0;
                foreach (KeyboardKey key in Keys)
                {
                    // The key must be resized before its width is added, otherwise the previous
                    // orientation's width would be summed.
                    key.Update();
                    _width += key.Width;
                }
                RaisePropertyChange("Width");
                RaisePropertyChange("Height");
            }
        }
    }
}
