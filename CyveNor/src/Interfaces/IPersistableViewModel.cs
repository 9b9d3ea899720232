using System.Collections.Generic;

namespace CyveNor.Interfaces
{
    /// <summary>
    /// Contract for saving and restoring a view model's state through shared dictionaries.
    /// </summary>
    public interface IPersistableViewModel
    {
        /// <summary>
        /// A singular persistence structure across application for breakpoint state.
        /// </summary>
        /// <param name="controlStates">The key-value pair of states for controls.</param>
        void CurrentStates(IDictionary<string, string> controlStates);

        /// <summary>
        /// Restores breakpoint state from the application dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary of fixed state objects.</param>
        void Restore(IDictionary<string, object> dictionary);

        /// <summary>
        /// Saves breakpoint state to the fixed dictionary.
        /// </summary>
        /// <param name="dictionary">The fixed dictionary to save</param>
        void Save(IDictionary<string, object> dictionary);
    }
}
