using System.Linq.Expressions;
using Newtonsoft.Json.Serialization;

namespace Peak.Tools.Serialization
{
    public partial class Serializer
    {
        private static Serializer PathSegmentsReader { get; } = new Serializer();

        /// <summary>
        /// Property names and array indexes selected by an expression, from the root.
        /// </summary>
        internal static IList<string> GetPathSegmentsOf(Expression expression)
        {
            return PathSegmentsReader.GetPathSegments(expression).ToList();
        }

        /// <summary>
        /// Name under which the accessed member is written in JSON ([JsonProperty] or [DataMember] names win).
        /// </summary>
        private static string GetPropertyNameFromMemberExpression(MemberExpression memberExpression)
        {
            var member = memberExpression.Member;
            var declaringType = memberExpression.Expression?.Type ?? member.DeclaringType;
            if (declaringType != null && ContractResolver.ResolveContract(declaringType) is JsonObjectContract contract)
            {
                var property = contract.Properties.FirstOrDefault(p => p.UnderlyingName == member.Name && !p.Ignored);
                if (property != null)
                {
                    return property.PropertyName;
                }
            }

            return member.Name;
        }
    }
}
