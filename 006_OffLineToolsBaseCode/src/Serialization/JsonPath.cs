using System.Globalization;
using System.Linq.Expressions;
using System.Text;

namespace Peak.Tools.Serialization
{
    /// <summary>
    /// Path of a value inside a JSON document, written the way <see cref="Newtonsoft.Json.JsonReader.Path"/> writes it (e.g. "a.b[0]['c d']").
    /// </summary>
    public sealed class JsonPath : IEquatable<JsonPath>
    {
        private static class Constants
        {
            public static readonly char[] CharactersToEscape = { '.', ' ', '\'', '/', '"', '[', ']', '(', ')', '\t', '\n', '\r', '\f', '\b', '\\', '\u0085', '\u2028', '\u2029' };
        }

        public JsonPath(string path, Type type = null)
            : this(ParseSegments(path), type)
        {
        }

        private JsonPath(IEnumerable<(string Name, bool IsIndex)> segments, Type type)
        {
            var segmentList = segments.ToList();
            Segments = segmentList.Select(s => s.Name).ToList().AsReadOnly();
            Path = BuildPath(segmentList);
            Type = type ?? typeof(object);
        }

        /// <summary>
        /// Path as written by the JSON reader.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Property names and array indexes, from the root.
        /// </summary>
        public IList<string> Segments { get; }

        /// <summary>
        /// Type of the value the path leads to.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Creates the path selected by an expression such as <c>x => x.Items[0].Name</c>.
        /// </summary>
        public static JsonPath Create(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            while (expression is UnaryExpression { NodeType: ExpressionType.Quote } quote)
            {
                expression = quote.Operand;
            }

            if (expression is LambdaExpression lambda)
            {
                expression = lambda.Body;
            }

            var valueExpression = expression;
            while (valueExpression is UnaryExpression { NodeType: ExpressionType.Convert } convert)
            {
                valueExpression = convert.Operand;
            }

            var segments = Serializer.GetPathSegmentsOf(expression)
                .Select(s => (s, int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out _)));
            return new JsonPath(segments, valueExpression.Type);
        }

        private static IEnumerable<(string Name, bool IsIndex)> ParseSegments(string path)
        {
            var segments = new List<(string, bool)>();
            if (string.IsNullOrEmpty(path))
            {
                return segments;
            }

            var i = 0;
            var current = new StringBuilder();
            while (i < path.Length)
            {
                var c = path[i];
                if (c == '.')
                {
                    AddCurrent();
                    i++;
                }
                else if (c == '[')
                {
                    AddCurrent();
                    i++;
                    if (i < path.Length && (path[i] == '\'' || path[i] == '"'))
                    {
                        var quote = path[i++];
                        while (i < path.Length && path[i] != quote)
                        {
                            if (path[i] == '\\' && i + 1 < path.Length)
                            {
                                i++;
                            }
                            current.Append(path[i++]);
                        }
                        segments.Add((current.ToString(), false));
                        current.Clear();
                        i++;
                        while (i < path.Length && path[i] != ']')
                        {
                            i++;
                        }
                    }
                    else
                    {
                        while (i < path.Length && path[i] != ']')
                        {
                            current.Append(path[i++]);
                        }
                        segments.Add((current.ToString().Trim(), true));
                        current.Clear();
                    }
                    i++;
                }
                else
                {
                    current.Append(c);
                    i++;
                }
            }
            AddCurrent();
            return segments;

            void AddCurrent()
            {
                if (current.Length > 0)
                {
                    segments.Add((current.ToString(), false));
                    current.Clear();
                }
            }
        }

        private static string BuildPath(IEnumerable<(string Name, bool IsIndex)> segments)
        {
            var builder = new StringBuilder();
            foreach (var (name, isIndex) in segments)
            {
                if (isIndex)
                {
                    builder.Append('[').Append(name).Append(']');
                }
                else if (name.IndexOfAny(Constants.CharactersToEscape) >= 0)
                {
                    builder.Append("['").Append(name.Replace("\\", "\\\\").Replace("'", "\\'")).Append("']");
                }
                else
                {
                    if (builder.Length > 0)
                    {
                        builder.Append('.');
                    }
                    builder.Append(name);
                }
            }
            return builder.ToString();
        }

        public bool Equals(JsonPath other)
        {
            return other != null && string.Equals(Path, other.Path, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JsonPath);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Path);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
