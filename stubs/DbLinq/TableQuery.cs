// Part of the DbLinq stand-in: a query over Table<TEntity>. When it runs, each table in the
// expression is replaced by the rows read from the file, and LINQ to Objects answers it, so every
// operator (Where, OrderBy, ThenByDescending, Select, FirstOrDefault, Single, Last, Max, ...) works.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DbLinq.Data.Linq
{
    internal sealed class TableQuery<T> : IOrderedQueryable<T>
    {
        private readonly TableQueryProvider _provider;
        private readonly Expression _expression;

        public TableQuery(TableQueryProvider provider, Expression expression)
        {
            _provider = provider;
            _expression = expression;
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return _expression; }
        }

        public IQueryProvider Provider
        {
            get { return _provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _provider.Execute<IEnumerable<T>>(_expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal sealed class TableQueryProvider : IQueryProvider
    {
        private static readonly IQueryProvider Objects = new EnumerableQuery<object>(new object[0]);

        public IQueryable CreateQuery(Expression expression)
        {
            Type element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(TableQuery<>).MakeGenericType(element), this, expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new TableQuery<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            return Objects.Execute(new TableLoader().Visit(expression));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            Expression loaded = new TableLoader().Visit(expression);
            if (typeof(TResult).IsGenericType && typeof(TResult).GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return (TResult)(object)Objects.CreateQuery(loaded);
            return Objects.Execute<TResult>(loaded);
        }

        /// <summary>Replaces each Table&lt;T&gt; in the expression with the rows it reads now.</summary>
        private sealed class TableLoader : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (node.Value != null && node.Value.GetType().IsGenericType
                    && node.Value.GetType().GetGenericTypeDefinition() == typeof(Table<>))
                {
                    Type element = node.Value.GetType().GetGenericArguments()[0];
                    var rows = (IEnumerable)node.Value.GetType().GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(node.Value, null);
                    return Expression.Constant(Queryable.AsQueryable(rows), typeof(IQueryable<>).MakeGenericType(element));
                }
                return base.VisitConstant(node);
            }
        }
    }
}
