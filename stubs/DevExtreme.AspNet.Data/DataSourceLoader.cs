// Stand-in for the DevExtreme.AspNet.Data library (not served here): applies load options to an IQueryable as expression trees.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Newtonsoft.Json.Linq;

namespace DevExtreme.AspNet.Data
{
    public static class DataSourceLoader
    {
        // An unknown field or operator, or a value that does not fit the field's type, throws ArgumentException.
        public static async Task<LoadResult> LoadAsync<T>(IQueryable<T> source, DataSourceLoadOptionsBase options, CancellationToken cancellationToken = default)
        {
            var isAsync = source.Provider is IAsyncQueryProvider;
            var query = source;
            if (options.Filter != null)
            {
                var p = Expression.Parameter(typeof(T), "x");
                Expression body;
                try
                {
                    body = BuildFilter(JArray.FromObject(options.Filter), p);
                }
                catch (Exception e) when (e is not ArgumentException)
                {
                    throw new ArgumentException("Invalid filter: " + e.Message, e);
                }
                query = query.Where(Expression.Lambda<Func<T, bool>>(body, p));
            }

            // Only data and totalCount are filled; grouping, group counts and summaries, which the
            // library computes from its load options, are never produced here.
            var result = new LoadResult();
            if (options.RequireTotalCount)
                result.totalCount = isAsync ? await query.CountAsync(cancellationToken) : query.Count();

            query = ApplySort(query, options);
            if (options.Skip > 0)
                query = query.Skip(options.Skip);
            if (options.Take > 0)
                query = query.Take(options.Take);
            result.data = isAsync ? await query.ToListAsync(cancellationToken) : query.ToList();
            return result;
        }

        private static IQueryable<T> ApplySort<T>(IQueryable<T> query, DataSourceLoadOptionsBase options)
        {
            var sort = (options.Sort ?? Array.Empty<SortingInfo>()).ToList();
            // The query's own order stands when the client asks for none.
            if (sort.Count == 0 && IsOrdered(query.Expression))
                return query;
            foreach (var key in options.PrimaryKey ?? Array.Empty<string>())
            {
                if (!sort.Any(s => string.Equals(s.Selector, key, StringComparison.OrdinalIgnoreCase)))
                    sort.Add(new SortingInfo { Selector = key });
            }

            var p = Expression.Parameter(typeof(T), "x");
            for (var i = 0; i < sort.Count; i++)
            {
                var member = Member(p, sort[i].Selector);
                var method = (i == 0 ? "OrderBy" : "ThenBy") + (sort[i].Desc ? "Descending" : "");
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), member.Type },
                    query.Expression, Expression.Quote(Expression.Lambda(member, p))));
            }
            return query;
        }

        private static bool IsOrdered(Expression expression)
        {
            while (expression is MethodCallExpression call && call.Arguments.Count > 0)
            {
                if (call.Method.DeclaringType == typeof(Queryable) && call.Method.Name.StartsWith("OrderBy"))
                    return true;
                expression = call.Arguments[0];
            }
            return false;
        }

        private static Expression Member(Expression target, string selector)
        {
            foreach (var name in (selector ?? "").Split('.'))
            {
                var property = target.Type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"Unknown field '{selector}'");
                target = Expression.Property(target, property);
            }
            return target;
        }

        private static Expression BuildFilter(JToken node, ParameterExpression p)
        {
            if (node is not JArray items || items.Count == 0)
                throw new ArgumentException("Invalid filter: " + node);
            if (items[0].Type == JTokenType.String && (string)items[0] == "!")
                return Expression.Not(BuildFilter(items[1], p));
            if (items[0] is JArray)
            {
                Expression group = null;
                var or = false;
                foreach (var item in items)
                {
                    if (item is not JArray)
                    {
                        or = ((string)item).ToLowerInvariant() switch
                        {
                            "and" => false,
                            "or" => true,
                            _ => throw new ArgumentException("Invalid group operator: " + item)
                        };
                        continue;
                    }
                    var condition = BuildFilter(item, p);
                    group = group == null ? condition : or ? Expression.OrElse(group, condition) : Expression.AndAlso(group, condition);
                }
                return group;
            }

            // [field, op, value], or [field, value] for "=".
            var member = Member(p, (string)items[0]);
            var op = items.Count == 2 ? "=" : ((string)items[1]).ToLowerInvariant();
            var raw = items[items.Count - 1] is JValue v ? v.Value : throw new ArgumentException("Invalid filter value: " + items[items.Count - 1]);

            if (op is "contains" or "notcontains" or "startswith" or "endswith")
            {
                var text = member.Type == typeof(string) ? member : Expression.Call(member, "ToString", null);
                Expression call = Expression.Call(text, op switch { "startswith" => "StartsWith", "endswith" => "EndsWith", _ => "Contains" }, null,
                    Parameter(Convert.ToString(raw, CultureInfo.InvariantCulture) ?? "", typeof(string)));
                return op == "notcontains" ? Expression.Not(call) : call;
            }

            var kind = op switch
            {
                "=" => ExpressionType.Equal,
                "<>" => ExpressionType.NotEqual,
                "<" => ExpressionType.LessThan,
                ">" => ExpressionType.GreaterThan,
                "<=" => ExpressionType.LessThanOrEqual,
                ">=" => ExpressionType.GreaterThanOrEqual,
                _ => throw new ArgumentException("Unknown filter operator: " + op)
            };
            var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            var value = ToType(raw, type);
            if (value == null && type.IsValueType && member.Type == type)
                member = Expression.Convert(member, typeof(Nullable<>).MakeGenericType(type));
            var right = Parameter(value, member.Type);
            if (type == typeof(string) && kind is not (ExpressionType.Equal or ExpressionType.NotEqual))
                return Expression.MakeBinary(kind, Expression.Call(typeof(string), nameof(string.Compare), null, member, right), Expression.Constant(0));
            return Expression.MakeBinary(kind, member, right);
        }

        private static object ToType(object raw, Type type)
        {
            var text = Convert.ToString(raw, CultureInfo.InvariantCulture);
            if (type == typeof(string))
                return text;
            if (string.IsNullOrEmpty(text))
                return null;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // A field of a constant holder, so EF sends the value as a SQL parameter rather than a literal.
        private static Expression Parameter(object value, Type type)
        {
            var holder = Activator.CreateInstance(typeof(Holder<>).MakeGenericType(type), value);
            return Expression.Field(Expression.Constant(holder), "Value");
        }

        private sealed class Holder<TValue>
        {
            public readonly TValue Value;

            public Holder(TValue value)
            {
                Value = value;
            }
        }
    }
}
