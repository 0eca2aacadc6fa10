using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Finds types, reads and writes members by name or by lambda, and converts values.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// A type by its assembly-qualified or full name, looked up in all loaded assemblies. With
        /// byShortName a bare class name ("Startup") matches too, the entry assembly first. Null
        /// when nothing matches.
        /// </summary>
        public static Type FindType(string typeName, bool byShortName = false)
        {
            if (string.IsNullOrEmpty(typeName)) return null;

            var type = Type.GetType(typeName);
            if (type != null) return type;

            var entry = Assembly.GetEntryAssembly();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(it => it == entry ? 0 : 1).ToList();
            foreach (var assembly in assemblies)
            {
                type = assembly.GetType(typeName);
                if (type != null) return type;
            }

            if (byShortName)
            {
                foreach (var assembly in assemblies)
                {
                    type = getTypes(assembly).FirstOrDefault(it => it.Name == typeName);
                    if (type != null) return type;
                }
            }
            return null;
        }

        private static IEnumerable<Type> getTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(it => it != null);
            }
        }

        /// <summary>
        /// The name of the member the lambda reads: "B" for it => it.A.B.
        /// </summary>
        public static string GetPropertyName(LambdaExpression expression)
        {
            return getMemberPath(expression).Last().Name;
        }

        /// <summary>
        /// The dotted member path the lambda reads: "A.B" for it => it.A.B.
        /// </summary>
        public static string GetFullPropertyName(LambdaExpression expression)
        {
            return string.Join(".", getMemberPath(expression).Select(it => it.Name));
        }

        public static void SetPropertyValue<T, V>(Expression<Func<T, V>> property, T target, V value)
        {
            SetPropertyValueForExpression(property, target, value);
        }

        /// <summary>
        /// Sets the member the lambda points at on target; a nested path is walked from target.
        /// The value is converted to the member type.
        /// </summary>
        public static void SetPropertyValueForExpression(LambdaExpression property, object target, object value)
        {
            var path = getMemberPath(property);
            var obj = target;
            for (int i = 0; i < path.Count - 1; i++)
                obj = getMemberValue(path[i], obj);
            setMemberValue(path[path.Count - 1], obj, value);
        }

        /// <summary>
        /// Sets a public property (or field) by name; a dotted name is walked from target.
        /// </summary>
        public static void SetPropertyValue(this object target, string name, object value)
        {
            var parts = name.Split('.');
            var obj = target;
            for (int i = 0; i < parts.Length - 1; i++)
                obj = getMemberValue(findMember(obj.GetType(), parts[i]), obj);
            setMemberValue(findMember(obj.GetType(), parts[parts.Length - 1]), obj, value);
        }

        /// <summary>
        /// Reads a public property (or field) by name, converted to T; a dotted name is walked from
        /// target, and a null on the way gives default.
        /// </summary>
        public static T GetPropertyValue<T>(object target, string name)
        {
            object obj = target;
            foreach (var part in name.Split('.'))
            {
                if (obj == null) return default;
                obj = getMemberValue(findMember(obj.GetType(), part), obj);
            }
            return ChangeType<T>(obj);
        }

        /// <summary>
        /// The lambda's body bound to target instead of its parameter, as a parameterless lambda
        /// returning object.
        /// </summary>
        public static Expression<Func<object>> InvokeMemberExpression(LambdaExpression property, object target)
        {
            var body = bindParameter(property, target);
            if (body.Type != typeof(object))
                body = Expression.Convert(body, typeof(object));
            return Expression.Lambda<Func<object>>(body);
        }

        /// <summary>
        /// The member the lambda reads, bound to model and typed as TRes (the object conversion of
        /// the lambda is dropped), so it can serve as a Blazor ValueExpression.
        /// </summary>
        public static Expression<Func<TRes>> InvokeMemberExpression<TModel, TRes>(Expression<Func<TModel, object>> property, TModel model)
        {
            var body = bindParameter(property, model);
            if (body.Type != typeof(TRes))
                body = Expression.Convert(body, typeof(TRes));
            return Expression.Lambda<Func<TRes>>(body);
        }

        private static Expression bindParameter(LambdaExpression property, object target)
        {
            var parameter = property.Parameters[0];
            return new parameterReplacer(parameter, Expression.Constant(target, parameter.Type)).Visit(stripConvert(property.Body));
        }

        public static T ChangeType<T, S>(S value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        public static T ChangeType<T>(this object value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Converts value to type: null gives the type's default, JSON elements are deserialized,
        /// strings are parsed with the invariant culture, enums are taken by name or number.
        /// </summary>
        internal static object ChangeType(object value, Type type)
        {
            if (type == typeof(object)) return value;

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is JsonElement json)
                return json.ValueKind == JsonValueKind.Null || json.ValueKind == JsonValueKind.Undefined ? defaultOf(type) : json.Deserialize(type);
            if (value == null) return defaultOf(type);
            if (type.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);

            if (value is string s)
            {
                if (string.IsNullOrWhiteSpace(s)) return defaultOf(type);
                if (target.IsEnum) return Enum.Parse(target, s, true);
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string))) return converter.ConvertFromInvariantString(s);
            }
            if (target.IsEnum) return Enum.ToObject(target, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

            var to = TypeDescriptor.GetConverter(target);
            if (to.CanConvertFrom(value.GetType())) return to.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            var from = TypeDescriptor.GetConverter(value.GetType());
            if (from.CanConvertTo(target)) return from.ConvertTo(null, CultureInfo.InvariantCulture, value, target);

            throw new InvalidCastException($"Cannot convert '{value.GetType()}' to '{type}'.");
        }

        private static object defaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        /// <summary>
        /// The [Description] text of an enum value, or its name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        public static bool IsAssignableTo<T, TI>()
        {
            return typeof(T).IsAssignableTo(typeof(TI));
        }

        public static object InvokeGeneric(Type type, object target, Type[] typeArguments, string methodName, params object[] args)
        {
            return InvokeGeneric(type, target, typeArguments, methodName, ref args);
        }

        /// <summary>
        /// Calls the generic method methodName of type (static when target is null) made with
        /// typeArguments; the overload is picked by the count of type arguments and of args.
        /// </summary>
        public static object InvokeGeneric(Type type, object target, Type[] typeArguments, string methodName, ref object[] args)
        {
            args ??= [];
            var count = args.Length;
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(it => it.Name == methodName
                    && it.IsGenericMethodDefinition
                    && it.GetGenericArguments().Length == typeArguments.Length
                    && it.GetParameters().Length == count);
            if (method == null)
                throw new MissingMethodException(type.FullName, methodName);

            return method.MakeGenericMethod(typeArguments).Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>
        /// The public readable properties of o by name (fields too with includeFields); members
        /// whose value is null are left out unless includeNullValues.
        /// </summary>
        public static IDictionary<string, object> GetProperties(object o, bool includeNullValues, bool includeFields)
        {
            var result = new Dictionary<string, object>();
            if (o == null) return result;

            foreach (var p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(it => it.CanRead && it.GetIndexParameters().Length == 0))
            {
                var value = p.GetValue(o);
                if (value != null || includeNullValues) result[p.Name] = value;
            }
            if (includeFields)
            {
                foreach (var f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = f.GetValue(o);
                    if (value != null || includeNullValues) result[f.Name] = value;
                }
            }
            return result;
        }

        private static Expression stripConvert(Expression expression)
        {
            while (expression is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked))
                expression = u.Operand;
            return expression;
        }

        /// <summary>
        /// The members the lambda reads, outermost first.
        /// </summary>
        private static List<MemberInfo> getMemberPath(LambdaExpression expression)
        {
            var path = new List<MemberInfo>();
            var body = stripConvert(expression.Body);
            while (body is MemberExpression member)
            {
                path.Insert(0, member.Member);
                if (member.Expression == null) break;
                body = stripConvert(member.Expression);
            }
            if (path.Count == 0)
                throw new ArgumentException($"'{expression}' is not a property expression.", nameof(expression));
            return path;
        }

        /// <summary>
        /// The public property or field of that name, from the most derived declaration (so a
        /// member hidden with "new" is not ambiguous).
        /// </summary>
        private static MemberInfo findMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var member = (MemberInfo)t.GetProperty(name, flags) ?? t.GetField(name, flags);
                if (member != null) return member;
            }
            throw new ArgumentException($"'{type.FullName}' has no property '{name}'.", nameof(name));
        }

        private static object getMemberValue(MemberInfo member, object obj)
        {
            return member is PropertyInfo p ? p.GetValue(obj) : ((FieldInfo)member).GetValue(obj);
        }

        private static void setMemberValue(MemberInfo member, object obj, object value)
        {
            if (member is PropertyInfo p)
                p.SetValue(obj, ChangeType(value, p.PropertyType));
            else
            {
                var f = (FieldInfo)member;
                f.SetValue(obj, ChangeType(value, f.FieldType));
            }
        }

        private class parameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;
            private readonly Expression replacement;

            public parameterReplacer(ParameterExpression parameter, Expression replacement)
            {
                this.parameter = parameter;
                this.replacement = replacement;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == parameter ? replacement : base.VisitParameter(node);
            }
        }
    }
}
