using System;
using System.Linq.Expressions;

namespace ProductionControl.Domain.Extensions
{
	/// <summary>
	/// Builds setters from getter lambdas.
	/// </summary>
	public static class ExpressionExtensions
	{
		/// <summary>
		/// Turns e =&gt; e.Name into (e, value) =&gt; e.Name = value and reuses the getter's
		/// parameter; the value is converted back to the member's type. Returns null when the body
		/// is not a member access.
		/// </summary>
		public static Expression<Action<TObject, TValue>> CreateAssignExpression<TObject, TValue>(
			this Expression<Func<TObject, TValue>> sourceExpression)
		{
			var memberExpression = sourceExpression.Body.ExtractMemberExpression();
			if (memberExpression == null)
				return null;
			var valueParameter = Expression.Parameter(typeof(TValue), "value");
			return Expression.Lambda<Action<TObject, TValue>>(
				Expression.Assign(memberExpression, Expression.Convert(valueParameter, memberExpression.Type)),
				sourceExpression.Parameters[0], valueParameter);
		}


		/// <summary>
		/// Turns () =&gt; obj.Name into value =&gt; obj.Name = value.
		/// </summary>
		public static Expression<Action<TObject>> CreateAssignExpression<TObject>(
			this Expression<Func<TObject>> sourceExpression)
		{
			var memberExpression = sourceExpression.Body.ExtractMemberExpression();
			if (memberExpression == null)
				return null;
			var valueParameter = Expression.Parameter(typeof(TObject), "value");
			return Expression.Lambda<Action<TObject>>(Expression.Assign(memberExpression, Expression.Convert(valueParameter, memberExpression.Type)), valueParameter);
		}

		private static MemberExpression ExtractMemberExpression(this Expression expression)
		{
			if (expression == null)
				return null;
			// Conversions are unwrapped, so e => (object)e.Id still resolves to the Id member.
			if (expression is UnaryExpression)
				return ExtractMemberExpression(((UnaryExpression)expression).Operand);
			var memberExpression = expression as MemberExpression;
			if (memberExpression != null)
				return memberExpression;
			return null;
		}
	}
}
