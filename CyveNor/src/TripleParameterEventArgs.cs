namespace CyveNor
{
    /// <summary>
    /// Holds three parameter.
    /// </summary>
    public class TripleParameterEventArgs<T1, T2, T3> : DualParameterEventArgs<T1, T2>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TripleParameterEventArgs"/> class.
        /// </summary>
        public TripleParameterEventArgs(T1 parameter1, T2 parameter2, T3 parameter3) : base(parameter1, parameter2)
        {
            Parameter3 = parameter3;
        }

        /// <summary>
        /// Performs an implcit conversion of a paramter array to <see cref="TripleParameterEventArgs"/>.
        /// </summary>
        public static implicit operator TripleParameterEventArgs<T1, T2, T3>(object[] parameters)
        {
            // Only an array of exactly three items converts; any other length, or null, gives
            // null. Elements whose types do not match throw an InvalidCastException when cast.
            if ((parameters != null) && (parameters.Length == 3))
            {
                return new TripleParameterEventArgs<T1, T2, T3>((T1)parameters[0], (T2)parameters[1], (T3)parameters[2]);
            }

            return null;
        }

        /// <summary>
        /// Returns the third paramter.
        /// </summary>
        public T3 Parameter3 { get; set; }
    }
}
