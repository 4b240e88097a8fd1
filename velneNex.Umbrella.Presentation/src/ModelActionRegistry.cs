/*
 * Keeps, for each exact model type, a list of actions to run for that type. Register appends to
 * the list for the type, and Get returns that list or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
    public class ModelActionRegistry : IModelActionRegistry
    {
        /// <summary>
        /// The lists are stored as object because each key has its own
        /// List&lt;Action&lt;TModel&gt;&gt; element type. The casts in Register and Get rely on the
        /// type key matching the generic argument.
        /// </summary>
        private Dictionary<Type, object> actions = new Dictionary<Type, object>();

        public void Register<TModel>(Action<TModel> action)
        {
            // Registering several actions for one type keeps all of them in registration order.
            // Nothing removes duplicates.
            var current = (List<Action<TModel>>)actions.FindOrCreate(typeof(TModel), () => new List<Action<TModel>>());

            current.Add(action);
        }

        public IEnumerable<Action<TModel>> Get<TModel>()
        {
            // The lookup uses the exact typeof(TModel), so actions registered for a base type are
            // not returned for a derived type.
            return
                (IEnumerable<Action<TModel>>)
                actions.GetValueOrDefault(typeof(TModel), Enumerable.Empty<Action<TModel>>());
        }
    }
}
