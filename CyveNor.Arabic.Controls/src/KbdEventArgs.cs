/*
 * Routed event data holding a key code and its platform integer code; Handled starts false and
 * stays settable.
 */
using System.Windows;

namespace CyveNor.Arabic.Controls {
	public class KbdEventArgs : RoutedEventArgs {
		public KbdEventArgs (KeyCode keyCode, int platformkeyCode) {
			KeyCode = keyCode;
			PlatformkeyCode = platformkeyCode;
			Handled = false;
		}

		public bool Handled { get; set; }

		public KeyCode KeyCode { get; private set; }

		public int PlatformkeyCode { get; private set; }
	}
}
