// Stand-in for the application framework's object builder (Microsoft.Practices.ObjectBuilder), which
// no registry serves. A Builder creates an object and hands it through its strategies, stage by
// stage; under the default singleton policy it keeps the object in the locator and builds it once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.ObjectBuilder
{
    public enum BuilderStage
    {
        /// <summary>
        /// ObjectBuilder also has PreCreation and Creation stages ahead of these; only the two
        /// later ones exist here.
        /// </summary>
        Initialization,
        PostInitialization
    }

    public abstract class BuilderStrategy
    {
        public virtual object BuildUp(object existing)
        {
            return existing;
        }
    }

    public class StrategyList
    {
        internal readonly List<Tuple<BuilderStage, BuilderStrategy>> Strategies = new List<Tuple<BuilderStage, BuilderStrategy>>();

        public void AddNew<TStrategy>(BuilderStage stage) where TStrategy : BuilderStrategy, new()
        {
            Strategies.Add(Tuple.Create(stage, (BuilderStrategy)new TStrategy()));
        }
    }

    public class PolicyList : Dictionary<Type, object>
    {
        public void SetDefault<TPolicy>(TPolicy policy)
        {
            this[typeof(TPolicy)] = policy;
        }
    }

    public interface ISingletonPolicy
    {
        bool IsSingleton { get; }
    }

    public class SingletonPolicy : ISingletonPolicy
    {
        public SingletonPolicy(bool isSingleton)
        {
            IsSingleton = isSingleton;
        }

        public bool IsSingleton { get; }
    }

    public interface IReadWriteLocator
    {
        object Get(object key);
        void Add(object key, object value);
    }

    public class Locator : Dictionary<object, object>, IReadWriteLocator
    {
        public object Get(object key)
        {
            object value;
            return TryGetValue(key, out value) ? value : null;
        }
    }

    public class Builder
    {
        public Builder()
        {
            Strategies = new StrategyList();
            Policies = new PolicyList();
        }

        public StrategyList Strategies { get; }
        public PolicyList Policies { get; }

        public object BuildUp(IReadWriteLocator locator, Type type)
        {
            object policy;
            var singleton = Policies.TryGetValue(typeof(ISingletonPolicy), out policy) && ((ISingletonPolicy)policy).IsSingleton;
            if (singleton && locator.Get(type) != null) return locator.Get(type);

            // This needs a public parameterless constructor and injects nothing, unlike
            // ObjectBuilder's default strategies, which choose a constructor and resolve its
            // dependencies.
            var built = Activator.CreateInstance(type);
            foreach (var strategy in Strategies.Strategies.OrderBy(s => s.Item1))
            {
                built = strategy.Item2.BuildUp(built);
            }
            if (singleton) locator.Add(type, built);
            return built;
        }
    }
}
