/*
 * Declares locally built views. Each Create takes a view name, an optional version, and a body
 * action that receives an entity and an emit delegate; the body reports rows through that
 * delegate. Single-type overloads emit the entity type itself, while two-type overloads project
 * into TResult.
 */
using ParkFramework.Models;
using System;

namespace ParkFramework.Facades
{
    public interface ILocalViews
    {
        IView<TEntity> Create<TEntity>(string viewName, Action<TEntity,EmitViewEntry<TEntity>> bodyAction);
        IView<TEntity> Create<TEntity>(string viewName, string version, Action<TEntity,EmitViewEntry<TEntity>> bodyAction);
        IView<TResult> Create<TEntity,TResult>(string viewName, Action<TEntity,EmitViewEntry<TResult>> bodyAction);
        IView<TResult> Create<TEntity, TResult>(string viewName, string version, Action<TEntity, EmitViewEntry<TResult>> bodyAction);

        /// <summary>
        /// Compound bodies emit string arrays as keys, matching the compoundKey arrays that
        /// ICompoundView queries accept.
        /// </summary>
        ICompoundView<TEntity> CreateCompound<TEntity>(string viewName, Action<TEntity, CompoundEmitViewEntry<TEntity>> bodyAction);
        ICompoundView<TEntity> CreateCompound<TEntity>(string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TEntity>> bodyAction);
        ICompoundView<TResult> CreateCompound<TEntity, TResult>(string viewName, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction);
        ICompoundView<TResult> CreateCompound<TEntity, TResult>(string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction);
        

        void RefreshInternalViews();
    }
}
