/*
 * Declares per-model-type registration of actions and retrieval of a type's actions as a sequence.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation
{
    public interface IModelActionRegistry
    {
        void Register<TModel>(Action<TModel> action);

        IEnumerable<Action<TModel>> Get<TModel>();
    }
}
