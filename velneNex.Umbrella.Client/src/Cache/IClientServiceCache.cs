using System;
using System.Collections.Generic;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Client.Commands;

namespace velneNex.Umbrella.Client.Cache
{   
    #region Umbrella cache (next)
    /// <summary>
    /// Non-generic view so caches of different entity types can be handled together.
    /// </summary>
    public interface IClientServiceCache
    {
        /// <summary>
        /// Demande au serveur de nous renvoyer une nouvelle liste des items.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Charge les données si cela n'est pas déjà fait.
        /// </summary>
        IAsyncCommand Load { get; }

        IEnumerable<Object> Items { get; }
    }

    public interface IClientServiceCache<TEntity> : IClientServiceCache where TEntity: Entity
    {
        /// <summary>
        /// Hides the base Items with a typed sequence of the same items.
        /// </summary>
        new IEnumerable<TEntity> Items { get;}
    }
    #endregion
}
