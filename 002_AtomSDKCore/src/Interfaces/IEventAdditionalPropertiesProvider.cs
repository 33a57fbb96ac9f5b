using System.Collections.Generic;

namespace Atom.SDK.Core.Interfaces
{
    internal interface IEventAdditionalPropertiesProvider<TKey, TValue> {
        /// <summary>
        /// Adds to a dictionary some properties for application insights, propertyValues parameter is the dictionary of key value pairs with the
        /// event's properties if "additionalProperties" is overridden then the new can be added to the existing ones from propertyValues.
        /// Additional properties should be used as a basis for grouping into categories by the ones that implement this interface.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="propertyValues"></param>
        void AddAdditionalProperties(string eventName, ref Dictionary<string, TValue> propertyValues);
    }
}
