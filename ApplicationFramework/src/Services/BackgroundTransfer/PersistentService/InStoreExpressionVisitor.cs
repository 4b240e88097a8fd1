/*
 * Rewrites a predicate written against IBackgroundTransferItem so that lookups in its ExtraData
 * dictionary become queries over the ExtraDataValue collection of
 * PersistentBackgroundTransferExtraData rows, which a relational provider can translate. Visit
 * walks the stored lambda. VisitMethodCall intercepts ContainsKey and indexer calls made on the
 * ExtraData property and hands every other node to the base visitor. The PropertyInfo objects it
 * compares against and builds with are resolved from small lambda expressions and kept in static
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using velneNex.Umbrella;
using velneNex.Umbrella.Services.Diagnostics;

using ApplicationFramework.Contracts.BackgroundTransfer;
using DORMELIA.ApplicationFramework.Extensions;


namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
	/// <summary>
	/// A custom expression visitor which convert any query about IBackgroundTransferItem into PersistentBackgroundTransferItem query.
	/// It's mainly necessary due to dictionary which are not compatible with object relational model.
	/// </summary>
	internal class InStoreExpressionVisitor : ExpressionVisitor
	{
		private readonly Expression<Func<IBackgroundTransferItem, bool>> _expression;
		/// <summary>
		/// The lambda's own parameter; the rewritten nodes reuse it so the new body stays bound to
		/// the lambda being rebuilt.
		/// </summary>
		private readonly ParameterExpression _itemExpression;

		private static PropertyInfo _bgTranfserItem_ExtraData;
		private static PropertyInfo _bgTransferItem_ExtraDataValue;
		private static PropertyInfo _extraData_Key;
		private static PropertyInfo _extraData_Value;

		public InStoreExpressionVisitor(Expression<Func<IBackgroundTransferItem, bool>> expression)
		{
			_expression = expression;
			_itemExpression = expression.Parameters.First();
		}

		public Expression<Func<IBackgroundTransferItem, bool>> Visit()
		{
			using (Performance.Measure("InStoreExpressionVisitor.Visit"))
				return (Expression<Func<IBackgroundTransferItem, bool>>)base.Visit(_expression);
		}

		protected override Expression VisitMethodCall(MethodCallExpression node)
		{
			using (Performance.Measure("InStoreExpressionVisitor.VisitMethodCall"))
			{
				Expression result;
				var objectOperand = node.Object as MemberExpression;
				// Only calls whose target is the interface's ExtraData property match; the same
				// property reached through the concrete type has a different PropertyInfo and is
				// left untouched.
				if (objectOperand != null && objectOperand.Member.Equals(BgTransferItem_ExtraData))
				{
					// if it concerns the extra data property, the actual query have to be changed

					// Dictionary.ContainsKey(key)
					if (node.Method.Name == "ContainsKey" && node.Arguments.Count == 1)
					{
						// The key expression is reused as given, whether it is a constant or a
						// captured variable; the item parameter, typed as the interface, is
						// converted to PersistentBackgroundTransferItem to reach ExtraDataValue.
						Expression keyExpression = node.Arguments[0];

						/* Convert the following
						 * i => i.ExtraData.ContainsKey("Key")
						 * 
						 * into, with i : PersistentBackgroundTransferItem
						 * i => i.ExtraDataValue.Any(extraData => extraData.Key == "Key")
						 */

						var property = Expression.Property(Expression.Convert(_itemExpression, typeof(PersistentBackgroundTransferItem)), BgTransferItem_ExtraDataValue);
						var extraDataExpression = Expression.Parameter(typeof(PersistentBackgroundTransferExtraData), "extraData");

						var innerLambda = Expression.Lambda(
							Expression.MakeBinary(
								ExpressionType.Equal,
								Expression.Property(extraDataExpression, ExtraData_Key),
								keyExpression),
							extraDataExpression);

						// expression closure is the entire containskey
						result = Expression.Call(typeof(Enumerable), "Any", new[] { typeof(PersistentBackgroundTransferExtraData) }, property, innerLambda);
					}
					//Dictionary[key] getter, where key is concern
					else if (node.Method.Name == "get_Item" && node.Arguments.Count == 1)
					{
						// An indexer read compiles to a get_Item call; the matching row is looked
						// up and its Value read instead.
						Expression keyExpression = node.Arguments[0];
						/* Convert the following
						 * i => item.ExtraData[key]
						 * into
						 * i => i.ExtraDataValue.FirstOrDefault(extraData => extraData.Key == key).Value
						 */

						var property = Expression.Property(Expression.Convert(_itemExpression, typeof(PersistentBackgroundTransferItem)), BgTransferItem_ExtraDataValue);
						var extraDataExpression = Expression.Parameter(typeof(PersistentBackgroundTransferExtraData), "extraData");

						var innerLambda = Expression.Lambda(
							Expression.MakeBinary(
								ExpressionType.Equal,
								Expression.Property(extraDataExpression, ExtraData_Key),
								keyExpression),
							extraDataExpression);

						var firstOrDefaultCall = Expression.Call(
							typeof(Enumerable), "FirstOrDefault", new[] { typeof(PersistentBackgroundTransferExtraData) }, property, innerLambda);
						// Reading Value from the FirstOrDefault result gives a string, matching
						// the indexer's result type, so the surrounding expression still
						// type-checks.
						result = Expression.Property(firstOrDefaultCall, ExtraData_Value);
					}
					else
						result = base.VisitMethodCall(node);
				}
				else
					result = base.VisitMethodCall(node);

				return result;
			}
		}

		private static PropertyInfo BgTransferItem_ExtraData
		{
			// The member is taken from a lambda through FindMemberExpression rather than looked up
			// by name, so the compiler follows a property rename; Lazy.Get receives the static
			// field by reference to hold the result.
			get { return Lazy.Get(ref _bgTranfserItem_ExtraData, () => ((MemberExpression)((Expression<Func<IBackgroundTransferItem, IDictionary<string, string>>>)(i => i.ExtraData)).FindMemberExpression()).Member.As<PropertyInfo>()); }
		}

		private static PropertyInfo BgTransferItem_ExtraDataValue
		{
			get { return Lazy.Get(ref _bgTransferItem_ExtraDataValue, () => ((MemberExpression)((Expression<Func<PersistentBackgroundTransferItem, IEnumerable<PersistentBackgroundTransferExtraData>>>)(i => i.ExtraDataValue)).FindMemberExpression()).Member.As<PropertyInfo>()); }
		}

		private static PropertyInfo ExtraData_Key
		{
			get { return Lazy.Get(ref _extraData_Key, () => ((MemberExpression)((Expression<Func<PersistentBackgroundTransferExtraData, string>>)(d => d.Key)).FindMemberExpression()).Member.As<PropertyInfo>()); }
		}

		private static PropertyInfo ExtraData_Value
		{
			get { return Lazy.Get(ref _extraData_Value, () => ((MemberExpression)((Expression<Func<PersistentBackgroundTransferExtraData, string>>)(d => d.Value)).FindMemberExpression()).Member.As<PropertyInfo>()); }
		}
	}
}
