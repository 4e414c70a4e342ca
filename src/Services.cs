/*
 * Maybe wraps a result that may be missing, with its presence fixed when it is built, and
 * QueryCondition pairs an item, an operator and a value for repository filters.
 */
using System;

namespace LANNOLOR.Services
{
    // A value that may be missing; Value throws when there is none.
    public struct Maybe<T>
    {
        private readonly T _value;

        internal Maybe(T value)
        {
            _value = value;
            // For a non-nullable value type HasValue is always true, even for 0; only a null
            // reference or an empty Nullable counts as missing.
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue) throw new InvalidOperationException("Maybe has no value");
                return _value;
            }
        }
    }

    public static class Maybe
    {
        public static Maybe<T> Empty<T>()
        {
            // The default struct has HasValue false, so this gives an empty Maybe without calling
            // the constructor.
            return new Maybe<T>();
        }

        // A null value gives an empty Maybe.
        public static Maybe<T> ToMaybe<T>(this T value)
        {
            return new Maybe<T>(value);
        }
    }

    public enum QueryOperator
    {
        Equal,
        NotEqual,
        Less,
        Greater
    }

    public class QueryCondition
    {
        public QueryCondition(string item, QueryOperator queryOperator, object value)
        {
            Item = item;
            QueryOperator = queryOperator;
            Value = value;
        }

        public string Item { get; }
        public QueryOperator QueryOperator { get; }
        public object Value { get; }
    }
}
