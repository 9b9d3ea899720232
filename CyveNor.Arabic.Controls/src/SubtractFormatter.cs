/*
 * One-way binding converter that subtracts a numeric parameter from a double value.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace CyveNor.Arabic.Controls {

	public class SubtractFormatter : IValueConverter {

		public Object Convert (Object value, Type targetType, Object parameter, CultureInfo culture) {
			double val = (double)value;
			if (null != parameter) {
				double param = 0.0;
				// A parameter of "10" turns 50.0 into 40.0; one that fails to parse leaves the
				// value as is.
				if (double.TryParse (parameter.ToString (), out param)) {
					return val - param;
				}
			}
			return val;
		}

		public Object ConvertBack (Object value, Type targetType, Object parameter, CultureInfo culture) {
			throw new NotSupportedException ();
		}

	}
}
