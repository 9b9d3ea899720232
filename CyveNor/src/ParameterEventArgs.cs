/*
 * Wraps one value as event arguments, and converts a bare value into them implicitly so it can be
 * passed where arguments are expected.
 */
using System;

namespace CyveNor
{
    /// <summary>
    /// Holds a single parameter.
    /// </summary>
    public class ParameterEventArgs<T> : EventArgs
    {
        public ParameterEventArgs(T parameter)
        {
            Parameter1 = parameter;
        }

        /// <summary>
        /// A null value still produces a non-null wrapper holding null.
        /// </summary>
        public static implicit operator ParameterEventArgs<T>(T parameter)
        {
            return new ParameterEventArgs<T>(parameter);
        }

        public T Parameter1 { get; set; }
    }
}
