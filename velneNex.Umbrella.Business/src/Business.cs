/*
 * Generic business service over an IRepository<T>: reads query the repository for a load schema,
 * while create and update run the repository call between a before pass and an after pass of
 * rules. Rules are the registry's types, resolved through the service locator, followed by this
 * instance's own lists. Every BusinessException they raise is recorded in the ErrorTracker, and
 * all of them are thrown together as one CompositeBusinessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CommonServiceLocator;
using Unity;
using velneNex.Umbrella.Business.Exceptions;
using velneNex.Umbrella.Business.Rules;
using velneNex.Umbrella.DAL;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Business
{
    public class Business<T> : Injectable, IBusiness<T> 
        where T : Entity 
    {
        public Business()
        {
            // instCount is static in a generic class, so each closed type counts separately: the
            // third Business<A> built gets instNum 3, whatever number of Business<B> exist.
            instNum = ++instCount;
            instId = Guid.NewGuid();
            
            BeforeRules = new List<IBusinessRule>();
            AfterRules = new List<IBusinessRule>();
        }
        #region Properties

        [Dependency]
        public IRepository<T> Repository { get; set; }
        
        [Dependency]
        public IBusinessRuleRegistry RulesRegistry { get; set; }

        // STUFF SPECIFIC TO A BUSINESS INSTANCE
        
        public IList<IBusinessRule> BeforeRules { get; private set; }

        public IList<IBusinessRule> AfterRules { get; private set; }
        
        [Dependency]
        public IBusinessErrorTracker ErrorTracker { get; set; }
        
        // SOME BOOKKEEPING INFO
        
        private static int instCount;
        int instNum;
        Guid instId;
        #endregion
        
        #region Read Implementations
        
        public virtual IQueryable<T> Query( LoadSchema schema )
        {
            return Repository.Query( schema );
        }

        /// <summary>
        /// Only Criteria and Schema are read here; a null Criteria or any other Criteria type falls
        /// through to the NotImplementedException.
        /// </summary>
        public virtual IEnumerable<T> Read(LoadOptions options) 
        {
            // dispatch on the type of the criteria
            // if it's an id, query based on id
            if ( options.Criteria is Guid ) 
            {
                Guid id = (Guid) options.Criteria;
                // Where on the query is deferred, so nothing is fetched until the result is
                // enumerated; an id that matches nothing yields an empty sequence.
                return Query(options.Schema).Where(x => x.Id == id );
            }
            // if it's already an expression, execute it against the enumerable
            else if( options.Criteria is Expression<Func<T,bool>> )
            {
                return Query(options.Schema).Where((Expression<Func<T, bool>>) options.Criteria );
            }
            
            // if it is a query object, invoke the query, with schema
           
            else if( options.Criteria is Func<IQueryable<T>, IEnumerable<T>> )
            {
                return ((Func<IQueryable<T>,IEnumerable<T>>) options.Criteria)( Query(options.Schema) );
            }

            throw new NotImplementedException();
            
        }
        public PaginatedResult<T> Read( PaginationOptions options)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region CUD Implementations
        
        public virtual void Create( T entity )
        {
            Container.BuildUp(entity);
            // A failing before-rule throws here, so the repository is never called.
            ExecuteRules(Before, entity, null);
            
            Repository.Create( entity );
            // An after-rule failure reaches the caller after the repository Create has already
            // run.
            ExecuteRules(After, entity, null);
        } 
        
        public virtual T Update(T currentEntity, T previousEntity)
        {
            Container.BuildUp(currentEntity);
            if (previousEntity != null)
            {
                Container.BuildUp(previousEntity);
            }

            // This check happens before any rule runs, and it throws a plain Exception: an empty
            // Id or a null Version leaves no stored state to update against.
            if (currentEntity.Id == Guid.Empty || currentEntity.Version == null)
            {
                throw new Exception("can't update an entity with id or timestamp not set");
            }

            ExecuteRules(Before, currentEntity, previousEntity);
            
            Repository.Update(currentEntity);
            
            ExecuteRules(After, currentEntity, previousEntity);

            return currentEntity;
        }

        public virtual void Delete( T entity )
        {
            // No BuildUp and no rules run on delete.
            Repository.Delete( entity );
        }
        
        #endregion

        #region Rule Details
        
        protected virtual IEnumerable<IBusinessRule> Before
        {
            get
            {
                // The sequence is lazy: registry types are resolved through the service locator
                // each time it is enumerated, and this instance's BeforeRules follow them.
                return RulesRegistry.Before.Select(type => (IBusinessRule) ServiceLocator.GetInstance(type)).Concat(BeforeRules);
            }
        }

        protected virtual IEnumerable<IBusinessRule> After
        {
            get
            {
                return RulesRegistry.After.Select(type => (IBusinessRule) ServiceLocator.GetInstance(type)).Concat( AfterRules );
            }
        }
        
        protected void ExecuteRules(IEnumerable<IBusinessRule> rules, T currentEntity, T previousEntity)
        {
            var exception = new CompositeBusinessException();
            // Every rule runs even after one fails, so all errors surface together. An exception
            // that is not a BusinessException leaves the loop at once and skips the remaining
            // rules.
            foreach( var rule in rules  )
            {
                try {
                    rule.Execute(currentEntity, previousEntity);
                } catch( BusinessException e) {
                    exception.Items.Add(e);
                    ErrorTracker.AddError( e );
                }
            }
            if (exception.Items.Any()) throw exception;
        }
        #endregion
    }
    
}
