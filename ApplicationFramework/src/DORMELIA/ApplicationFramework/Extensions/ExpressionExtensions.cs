using System.Linq.Expressions;

namespace DORMELIA.ApplicationFramework.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The body of the lambda without the conversions and quotes around it, e.g. i.ExtraData
        /// for i => (object)i.ExtraData.
        /// </summary>
        public static Expression FindMemberExpression(this LambdaExpression expression)
        {
            var body = expression.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked || body.NodeType == ExpressionType.Quote)
                body = ((UnaryExpression)body).Operand;

            return body as MemberExpression;
        }
    }
}
