using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities;

/// <summary>
/// Вспомогательный класс для работы с выражениями-свойствами.
/// </summary>
public static class ExpressionHelper
{
    /// <summary>
    /// Создаёт массив структур вида TSource->объект каждый из которых содержит предыдущие свойства
    /// из <see cref="IEnumerable&lt;string>"/> <paramref name="propertyPaths"/>
    /// </summary>
    /// <typeparam name="TSource">Тип источника.</typeparam>
    /// <typeparam name="TResult">Тип результата.</typeparam>
    /// <param name="propertyPaths">Перечисление, содержащее пути свойств.</param>
    /// <returns>Массив структур вида TSource->(object)property.</returns>
    public static Expression<Func<TSource, TResult>>[] PropertyPathsToExpressions<TSource, TResult>(
        IEnumerable<string> propertyPaths) where TSource : class
    {
        var expressions = new List<Expression<Func<TSource, TResult>>>();
        // Each path such as "A.B" becomes obj => (TResult)obj.A.B; a missing property name makes
        // Expression.Property throw.
        foreach (var properties in propertyPaths.Select(static path => path.Split('.')))
        {
            var parameter = Expression.Parameter(typeof(TSource), @"obj");
            Expression member = Expression.Property(parameter, properties.First());
            for (var i = 1; i < properties.Length; i++)
                member = Expression.Property(member, properties[i]);
            // The conversion lets value-type properties fit a TResult such as object.
            var conversion = Expression.Convert(member, typeof(TResult));
            expressions.Add(Expression.Lambda<Func<TSource, TResult>>(conversion,
                parameter));
        }

        return expressions.ToArray();
    }


    /// <summary>
    /// Преобразует выражение-свойство в путь к свойству по его имени.
    /// </summary>
    /// <typeparam name="TSource">Тип, в котором производится определение свойства.</typeparam>
    /// <typeparam name="TResult">Тип результирующего значения свойства <paramref name="property"/>.</typeparam>
    /// <param name="property">Выражение-свойство.</param>
    /// <param name="propertyNameModifierFunc">Делегат для алтернативного получения имени свойства. В качестве первого параметра передается <see cref="PropertyInfo"/> некоторого свойства 
    /// <paramref name="TSource"/> или некоторого класса находящегося в свойство <paramref name="TSource"/>. В качестве второго параметра передается 
    /// стандартное имя выбранного свойства.</param>
    public static string ExpressionToPropertyPath<TSource, TResult>(Expression<Func<TSource, TResult>> property
        , Func<PropertyInfo, string, string> propertyNameModifierFunc = null) where TSource : class
    {
        // The called method throws on an empty result, so First always has an element.
        return ExpressionsToPropertyPaths(propertyNameModifierFunc, property).First();
    }


    /// <summary>
    /// Преобразует выражения-свойства в пути к свойству по их именам.
    /// </summary>
    /// <typeparam name="TSource">Тип, в котором производится определение свойства.</typeparam>
    /// <typeparam name="TResult">Тип результирующего значения свойства, определенного в выражении
    /// <paramref name="properties"/>.</typeparam>
    /// <param name="properties">Выражения-свойства.</param>
    public static IEnumerable<string> ExpressionsToPropertyPaths<TSource, TResult>(
        params Expression<Func<TSource, TResult>>[] properties)
        where TSource : class
    {
        return ExpressionsToPropertyPaths(null, properties);
    }

    /// <summary>
    /// Преобразует выражения-свойства в пути к свойству по их именам.
    /// </summary>
    /// <typeparam name="TSource">Тип, в котором производится определение свойства.</typeparam>
    /// <typeparam name="TResult">Тип результирующего значения свойства, определенного в выражении
    /// <paramref name="properties"/>.</typeparam>
    /// <param name="properties">Выражения-свойства.</param>
    /// <param name="propertyNameModifierFunc">Делегат для алтернативного получения имени свойства. В качестве первого параметра передается <see cref="PropertyInfo"/> некоторого свойства 
    /// <paramref name="TSource"/> или некоторого класса находящегося в свойство <paramref name="TSource"/>. В качестве второго параметра передается 
    /// стандартное имя выбранного свойства.</param>
    public static IEnumerable<string> ExpressionsToPropertyPaths<TSource, TResult>(
        Func<PropertyInfo, string, string> propertyNameModifierFunc,
        params Expression<Func<TSource, TResult>>[] properties)
        where TSource : class
    {
        var propertyPaths = new List<string>();
        var stack = new Stack<string>();
        foreach (var property in properties)
        {
            // A boxing or cast conversion wraps the member access when TResult differs from the
            // property type, so it is unwrapped first.
            var memberExpr = property.Body is UnaryExpression body
                ? body.Operand as MemberExpression
                : property.Body as MemberExpression;
            if (memberExpr == null)
                throw new ArgumentException(string.Format(CommonResources.ExceptionTemplate_InvalidExpression,
                    property));
            stack.Clear();
            // The walk goes from the outermost member inward, so a stack puts the names back into
            // root-first order: x => x.A.B gives "A.B".
            while (memberExpr != null)
            {
                var propertyName = memberExpr.Member.Name;
                var currentType = memberExpr.Member.ReflectedType;
                if (currentType == null)
                    throw new InvalidOperationException(CommonResources.Exception_Expression_ParameterNull);
                // The modifier receives the property looked up by name on ReflectedType; for a
                // field this lookup finds no property.
                var displayPropertyName = propertyNameModifierFunc != null
                    ? propertyNameModifierFunc(currentType.GetProperty(propertyName), propertyName)
                    : propertyName;
                stack.Push(displayPropertyName);
                // The chain stops at the lambda parameter or any non-member expression such as a
                // method call.
                memberExpr = memberExpr.Expression as MemberExpression;
            }

            propertyPaths.Add(string.Join(@".", stack.Select(static p => p)));
        }

        // An empty input array is rejected rather than giving an empty sequence.
        if (!propertyPaths.Any())
            throw new InvalidOperationException(CommonResources.Exception_Expression_GetPropertyPathError);
        return propertyPaths;
    }

    /// <summary>
    /// Создает словарь где ключом является свойство или свойство с путем у 
    /// экземпляра класса <paramref name="source"/>, а значением -
    /// значение этого свойства или свойства <c>null</c>.
    /// </summary>
    /// <param name="source">Экземпляр класса.</param>
    /// <param name="propertyPaths">Пути к свойствам (<see cref="ExpressionsToPropertyPaths{TSource,TResult}(Expression{Func{TSource,TResult}}[])"/>).</param>
    /// <param name="propertyNameModifierFunc">Делегат для алтернативного получения имени свойства. В качестве первого параметра передается <see cref="PropertyInfo"/>
    /// свойства класса <paramref name="source"/> или класса, который унаследован от класса <paramref name="source"/>.
    /// В качестве второго параметра передается стандартное имя свойства.</param>
    /// <typeparam name="T">Тип свойств находящихся в коллекции <paramref name="source"/>.</typeparam>
    /// <returns>Словарь значений свойств.</returns>
    public static Dictionary<string, object> PropertyPathsToPropertyValues<T>(T source,
        IEnumerable<string> propertyPaths, Func<PropertyInfo, string, string> propertyNameModifierFunc = null)
    {
        var sourceType = typeof(T);
        var result = new Dictionary<string, object>();
        var builder = new StringBuilder();
        foreach (var propertyPath in propertyPaths)
        {
            object currentSource = source;
            var currentType = sourceType;
            builder.Clear();
            foreach (var propertyName in propertyPath.Split('.'))
            {
                // Each step uses the runtime type of the current value, so properties declared
                // only on a derived type resolve.
                var runtimeProperty = currentType.GetRuntimeProperty(propertyName);
                builder.Append(propertyNameModifierFunc != null
                    ? propertyNameModifierFunc(runtimeProperty, propertyName)
                    : propertyName);
                // A trailing dot is added after every name and trimmed once the path is finished.
                builder.Append('.');
                currentSource = runtimeProperty.GetValue(currentSource);
                // A null along the way ends this path, and it is left out of the result.
                if (currentSource == null)
                    break;
                currentType = currentSource.GetType();
            }

            if (currentSource != null)
                result.Add(builder.ToString().TrimEnd('.'), currentSource);
        }

        return result;
    }
}
