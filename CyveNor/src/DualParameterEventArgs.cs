namespace CyveNor
{
    /// <summary>
    /// Holds two parameter.
    /// </summary>
    public class DualParameterEventArgs<T1, T2> : ParameterEventArgs<T1>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DualParameterEventArgs"/> class.
        /// </summary>
        public DualParameterEventArgs(T1 parameter1, T2 parameter2) : base(parameter1)
        {
            Parameter2 = parameter2;
        }

        /// <summary>
        /// Performs an implicit conversion of a paramter array to <see cref="DualParameterEventArgs"/>.
        /// </summary>
        public static implicit operator DualParameterEventArgs<T1, T2>(object[] parameters)
        {
            // Only an array of exactly two items converts; any other length, or null, gives null.
            // Elements that do not match the types throw an InvalidCastException.
            if ((parameters != null) && (parameters.Length == 2))
            {
                return new DualParameterEventArgs<T1, T2>((T1)parameters[0], (T2)parameters[1]);
            }

            return null;
        }

        /// <summary>
        /// Returns the second parameter.
        /// </summary>
        public T2 Parameter2 { get; set; }
    }
}
