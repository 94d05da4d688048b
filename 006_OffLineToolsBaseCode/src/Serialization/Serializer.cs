/*
 * Wraps Json.NET with shared settings, both for whole-object serialization and for reading,
 * replacing or removing single values inside a JSON string without deserializing all of it. The
 * path-based methods all lead into one streaming Search. It walks tokens with a JsonTextReader,
 * compares each reader path with the wanted JsonPath entries, and passes the positioned reader and
 * text offsets to a callback. Each callback either deserializes from the reader or cuts the
 * original string at those offsets. Missing paths, empty input and malformed JSON give a default
 * chosen by the caller instead of an exception. JsonEquals compares two documents token by token,
 * with tolerance for numbers and dates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Peak.Tools;

namespace Peak.Tools.Serialization
{
    /// <summary>
    /// Json serializer
    /// </summary>
    public partial class Serializer : ISerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Serializer"/> class.
        /// </summary>
        public Serializer()
        {
            // Dates are left as plain strings instead of being parsed, and GetJsonReader copies
            // this option, so JsonEquals sees date text and compares it as DateTimeOffset itself.
            // NumberJsonConverter applies to every operation that uses these settings.
            Settings = new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None,
                Converters = new List<JsonConverter> { new NumberJsonConverter() }
            };
        }

        /// <summary>
        /// The whole Settings object can be replaced. SupportInheritance and MinimizeContent read
        /// and write whichever instance is current, and every reader, serializer and JsonConvert
        /// call here takes its options from it at call time.
        /// </summary>
        public JsonSerializerSettings Settings { get; set; }

        /// <summary>
        /// Indicates if the JSON can have inheritance. Set Settings.TypeNameHandling to All and Settings.MetadataPropertyHandling to ReadAhead.
        /// </summary>
        public bool SupportInheritance
        {
            get
            {
                // True only when both options hold, so setting just one of them by hand leaves
                // this false.
                return Settings.TypeNameHandling == TypeNameHandling.All &&
                Settings.MetadataPropertyHandling == MetadataPropertyHandling.ReadAhead;
            }
            set
            {
                if (value)
                {
                    Settings.TypeNameHandling = TypeNameHandling.All;
                    Settings.MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead;
                }
                else
                {
                    // Turning the flag off writes the library defaults back, overwriting any other
                    // value set on these two options directly.
                    Settings.TypeNameHandling = TypeNameHandling.None;
                    Settings.MetadataPropertyHandling = MetadataPropertyHandling.Default;
                }
            }
        }

        /// <summary>
        /// Indicates if null and default values are left out of the JSON. Set Settings.NullValueHandling and Settings.DefaultValueHandling to Ignore.
        /// </summary>
        public bool MinimizeContent
        {
            get
            {
                return Settings.NullValueHandling == NullValueHandling.Ignore
                    && Settings.DefaultValueHandling == DefaultValueHandling.Ignore;
            }
            set
            {
                if (value)
                {
                    // Ignoring default values drops properties holding 0, false or other type
                    // defaults, not only nulls.
                    Settings.NullValueHandling = NullValueHandling.Ignore;
                    Settings.DefaultValueHandling = DefaultValueHandling.Ignore;
                }
                else
                {
                    // Turning the flag off restores Include for both options, replacing any other
                    // value set on them directly.
                    Settings.NullValueHandling = NullValueHandling.Include;
                    Settings.DefaultValueHandling = DefaultValueHandling.Include;
                }
            }
        }

        /// <summary>
        /// Returns the raw text of the selected value as it appears in json. For example,
        /// {"a":{"b":1}} with a selector for a gives {"b":1}. It returns null when the path is
        /// absent or the JSON is malformed.
        /// </summary>
        public string GetSerializedValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json)
        {
            return Search(pathSelector, json, null, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                {
                    // Look for the closing brace of a subobject or subarray (contents won't be preserved)
                    reader.Skip();
                }

                // After Skip the reader sits on the closing brace or bracket, so the end offset
                // covers the whole nested value. For a scalar it is the end of that token.
                var endPropertyValueIndex = GetIndex(json, reader);
                return json.Substring(startPropertyValueIndex, endPropertyValueIndex - startPropertyValueIndex);
            });
        }

        /// <summary>
        /// Same as the expression overload, but the path is a dotted string parsed by JsonPath.
        /// </summary>
        public string GetSerializedValue(string path, string json)
        {
            return Search(new JsonPath(path), json, null, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                {
                    // Look for the closing brace of a subobject or subarray (contents won't be preserved)
                    reader.Skip();
                }

                var endPropertyValueIndex = GetIndex(json, reader);
                return json.Substring(startPropertyValueIndex, endPropertyValueIndex - startPropertyValueIndex);
            });
        }

        public TReturn GetValue<TReturn>(string path, string json)
        {
            // Empty paths are rejected with ArgumentNullException, as are null ones.
            if (path.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(path));
            }

            return GetValue<TReturn>(new JsonPath(path), json);
        }

        public TReturn GetValue<TReturn>(JsonPath path, string json)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The callback runs with the reader on the value's first token, so Deserialize
            // consumes exactly that value. default(TReturn) comes back when the path is absent.
            return Search(path, json, default(TReturn), (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                var serializer = JsonSerializer.Create(Settings);
                return serializer.Deserialize<TReturn>(reader);
            });
        }

        public object GetValue(Expression pathExpression, Type valueType, string json)
        {
            if (pathExpression == null)
            {
                throw new ArgumentNullException(nameof(pathExpression));
            }

            // The expression is turned into a JsonPath first. A missing path returns whatever
            // valueType.GetDefault() yields.
            return Search(JsonPath.Create(pathExpression), json, valueType.GetDefault(), (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                var serializer = JsonSerializer.Create(Settings);
                return serializer.Deserialize(reader, valueType);
            });
        }

        public TValue GetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json)
        {
            return Search(pathSelector, json, default(TValue), (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                var serializer = JsonSerializer.Create(Settings);
                return serializer.Deserialize<TValue>(reader);
            });
        }

        /// <summary>
        /// Replaces the text of the value at path with Serialize(value), using the current
        /// Settings, and returns the new string. If the path is absent or the JSON is malformed,
        /// json is returned unchanged, so this never adds a property.
        /// </summary>
        public string SetValue(string path, object value, string json)
        {
            return Search(new JsonPath(path), json, json, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                {
                    // Look for the closing brace of a subobject or subarray (contents won't be preserved)
                    reader.Skip();
                }

                var endPropertyValueIndex = GetIndex(json, reader);
                // The span from just after the property name to the end of the old value goes to
                // ReplaceAt, together with the new serialized text.
                return json.ReplaceAt(startPropertyValueIndex, endPropertyValueIndex - startPropertyValueIndex, Serialize(value));
            });
        }

        /// <summary>
        /// Same replacement as the string-path overload, with the path taken from the selector
        /// expression.
        /// </summary>
        public string SetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, TValue value, string json)
        {
            return Search(pathSelector, json, json, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                {
                    // Look for the closing brace of a subobject or subarray (contents won't be preserved)
                    reader.Skip();
                }

                var endPropertyValueIndex = GetIndex(json, reader);
                return json.ReplaceAt(startPropertyValueIndex, endPropertyValueIndex - startPropertyValueIndex, Serialize(value));
            });
        }

        /// <summary>
        /// Deserializes the value at path into value and returns json with the whole property, name
        /// and value, removed. If the path is not found, value is default(TValue) and json comes
        /// back as it was.
        /// </summary>
        public string GetAndRemoveProperty<TValue>(string path, string json, out TValue value)
        {
            var tempValue = default(TValue);
            var newJson = Search(new JsonPath(path), json, json, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                var serializer = JsonSerializer.Create(Settings);
                tempValue = serializer.Deserialize<TValue>(reader);
                // startPropertyNameIndex is where the previous token ended, so the removed span
                // starts there and runs to the end of the value Deserialize just consumed.
                int removeLength = GetIndex(json, reader) - startPropertyNameIndex;

                // Also remove the separating comma that follows the property
                if (json[GetIndex(json, reader)] == ',' && json[startPropertyNameIndex] != ',')
                {
                    removeLength += 1;
                }

                return json.Remove(startPropertyNameIndex, removeLength);
            });
            value = tempValue;
            return newJson;
        }

        /// <summary>
        /// Reads several paths in one pass. Each value found is deserialized to the Type carried by
        /// its JsonPath and stored under that path. Paths that are not found are simply absent from
        /// the result.
        /// </summary>
        public Dictionary<JsonPath, object> GetValues(IEnumerable<JsonPath> paths, string json)
        {
            Dictionary<JsonPath, object> values = new Dictionary<JsonPath, object>();
            var serializer = JsonSerializer.Create(Settings);
            int pathsCount = paths.Count();
            Search(paths, json, (jsonPath, reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                values[jsonPath] = serializer.Deserialize(reader, jsonPath.Type);
                // The scan stops once the dictionary holds as many entries as paths has items. If
                // paths repeats an entry, that count is never reached and the whole document is
                // read.
                return values.Count == pathsCount;
            });

            return values;
        }

        private static IContractResolver ContractResolver { get; } = new DefaultContractResolver();

        /// <summary>
        /// Searches the specified property selector.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <typeparam name="TReturn">The type of the return.</typeparam>
        /// <param name="propertySelector">The property selector.</param>
        /// <param name="json">The json.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="valueFound">The value found.</param>
        private TReturn Search<TEntity, TValue, TReturn>(Expression<Func<TEntity, TValue>> propertySelector, string json, TReturn defaultValue, Func<JsonTextReader, int, int, TReturn> valueFound)
        {
            if (propertySelector == null)
            {
                throw new ArgumentNullException(nameof(propertySelector));
            }

            // A null selector throws before any parsing. Otherwise the selector becomes a JsonPath
            // through JsonPath.Create.
            return Search(JsonPath.Create(propertySelector), json, defaultValue, valueFound);
        }

        /// <summary>
        /// Searches the specified path.
        /// </summary>
        /// <typeparam name="TReturn">The type of the return.</typeparam>
        /// <param name="path">The path.</param>
        /// <param name="json">The json.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="valueFound">The value found.</param>
        private TReturn Search<TReturn>(JsonPath path, string json, TReturn defaultValue, Func<JsonTextReader, int, int, TReturn> valueFound)
        {
            // Adapts the typed callback to the object-based overload and casts the result back to
            // TReturn.
            return (TReturn)Search(path, json, (object)defaultValue, (reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                return valueFound(reader, startPropertyNameIndex, startPropertyValueIndex);
            });
        }

        /// <summary>
        /// Searches the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="json">The json.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="valueFound">The value found.</param>
        private object Search(JsonPath path, string json, object defaultValue, Func<JsonTextReader, int, int, object> valueFound)
        {
            // Stays defaultValue unless the path is found. The callback returns true, so the scan
            // stops at the first match.
            var value = defaultValue;
            Search(new[] { path }, json, (jsonPath, reader, startPropertyNameIndex, startPropertyValueIndex) =>
            {
                value = valueFound(reader, startPropertyNameIndex, startPropertyValueIndex);
                return true;
            });
            return value;
        }

        /// <summary>
        /// Searches the specified path.
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="json">The json.</param>
        /// <param name="valueFound">The value found.</param>
        private void Search(IEnumerable<JsonPath> paths, string json, Func<JsonPath, JsonTextReader, int, int, bool> valueFound)
        {
            // Null or empty JSON, or an empty list of paths, means nothing is found and valueFound
            // is never called.
            if (string.IsNullOrEmpty(json) || paths == null || !paths.Any())
            {
                return;
            }

            // A JsonReaderException from malformed or truncated JSON ends the search without error
            // and keeps whatever was already found.
            try
            {
                // Tracks whether the reader is directly inside an array. This decides whether
                // matches are tested on element tokens or on property names.
                bool isInArray = false;
                using (StringReader stringReader = new StringReader(json))
                using (var reader = GetJsonReader(stringReader))
                {
                    // Only an object or array root can contain a path, so a scalar or empty
                    // document ends the search.
                    if (!reader.Read())
                    {
                        return;
                    }
                    if (reader.TokenType == JsonToken.StartArray)
                    {
                        isInArray = true;
                    }
                    else if (reader.TokenType != JsonToken.StartObject)
                    {
                        return;
                    }

                    // Offset where the previous token ended. It is reset at the end of every pass
                    // of the loop and used as the start of a property's span.
                    int startPropertyNameIndex = GetIndex(json, reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndArray)
                        {
                            isInArray = false;
                        }
                        else if (isInArray)
                        {
                            // Array elements have no property name token, so the element's own
                            // path, such as items[2], is compared directly.
                            var foundPath = paths.FirstOrDefault(p => p.Path == reader.Path);
                            if (foundPath != null)
                            {
                                // Each element after the first is preceded by a comma at the
                                // previous token's end offset, so one character is skipped. The
                                // same offset is passed as both the name start and the value
                                // start.
                                startPropertyNameIndex += reader.Path.EndsWith("[0]") ? 0 : 1;
                                if (valueFound(foundPath, reader, startPropertyNameIndex, startPropertyNameIndex))
                                {
                                    return;
                                }
                            }
                            else
                            {
                                // The wanted value lies deeper inside this element, so the search
                                // descends into it instead of skipping it.
                                if (HasToGoInner(paths, reader.Path))
                                {
                                    // PrepareNextPathSegment returns true when the token to
                                    // descend into is a scalar, and that ends the whole search.
                                    if (PrepareNextPathSegment(reader, ref isInArray))
                                    {
                                        return;
                                    }
                                }
                                else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                                {
                                    // Look for the closing brace of the object or array
                                    reader.Skip();
                                }
                            }
                        }
                        else
                        {
                            // Inside objects only property names are tested. Their value tokens
                            // are read just below and then matched, descended into or skipped.
                            if (reader.TokenType == JsonToken.PropertyName)
                            {
                                // Offset right after the property name token, where the value text
                                // begins.
                                int startPropertyValueIndex = GetIndex(json, reader);
                                // Moves onto the value, so reader.Path and the callback see the
                                // value and not the name.
                                reader.Read();
                                var foundPath = paths.FirstOrDefault(p => p.Path == reader.Path);
                                if (foundPath != null)
                                {
                                    if (valueFound(foundPath, reader, startPropertyNameIndex, startPropertyValueIndex))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // The current value is on the way to a wanted path, so the
                                    // search steps into it.
                                    if (HasToGoInner(paths, reader.Path))
                                    {
                                        if (PrepareNextPathSegment(reader, ref isInArray))
                                        {
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Skip jumps over a whole nested object or array whose
                                        // path cannot lead to a wanted value. On a scalar it does
                                        // not move.
                                        reader.Skip();
                                    }
                                }
                            }
                        }
                        // Recorded after every token, so the next property's span begins where
                        // this one ended.
                        startPropertyNameIndex = GetIndex(json, reader);
                    } // End while (reader.Read())
                }
            }
            catch (JsonReaderException)
            {
                // Ignore any JSON reader exception since may be due to the JSON is not valid anymore
            }
        }

        /// <summary>
        /// Decides how to descend into the current value. An object or array sets isInArray for the
        /// next level and returns false so the scan continues. Anything else returns true, which
        /// callers treat as the end of the search.
        /// </summary>
        private bool PrepareNextPathSegment(JsonTextReader reader, ref bool isInArray)
        {
            if (reader.TokenType == JsonToken.StartObject)
            {
                isInArray = false;
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                isInArray = true;
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a JsonPath from the reader's current path. Returns true when its segments equal
        /// the leading segments of some searched path, for example a current path a.b against a
        /// wanted a.b.c.
        /// </summary>
        private bool HasToGoInner(IEnumerable<JsonPath> paths, string path)
        {
            var segmentedPath = new JsonPath(path);
            foreach (var searchedPath in paths)
            {
                bool segmentCompatible = true;
                for (int i = 0; i < segmentedPath.Segments.Count; i++)
                {
                    if (searchedPath.Segments[i] != segmentedPath.Segments[i])
                    {
                        segmentCompatible = false;
                        break;
                    }
                }

                // All segment match between searched path and actual path
                if (segmentCompatible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the current Settings, so SupportInheritance and MinimizeContent shape the output.
        /// </summary>
        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Settings);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        /// <summary>
        /// Deep copy by a JSON round trip. Only what the settings serialize survives. Members that
        /// are not serialized end up however constructing the type leaves them.
        /// </summary>
        public T Copy<T>(T obj)
        {
            return Deserialize<T>(Serialize(obj));
        }

        public bool IsJsonFormatValid(string json)
        {
            // Text that does not start with [ or { is reported valid without parsing. Only object
            // or array text is parsed.
            if (!json.StartsWith("[") && !json.StartsWith("{"))
                return true;

            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks both texts token by token in step, so whitespace and layout do not matter. The
        /// first difference returns false and sets diffAtPath. Otherwise diffAtPath stays empty,
        /// and the loop ends as soon as either text runs out of tokens.
        /// </summary>
        public bool JsonEquals(string json1, string json2, out string diffAtPath)
        {
            diffAtPath = string.Empty;
            using (var r1 = new StringReader(json1))
            using (JsonTextReader reader1 = GetJsonReader(r1))
            using (var r2 = new StringReader(json2))
            using (JsonTextReader reader2 = GetJsonReader(r2))
            {
                while (reader1.Read() && reader2.Read())
                {
                    // Structural tokens, the starts and ends of objects and arrays, are compared
                    // only by this type check.
                    if (reader1.TokenType != reader2.TokenType)
                    {
                        GetPath(out diffAtPath);
                        return false;
                    }

                    if (reader1.TokenType == JsonToken.PropertyName)
                    {
                        if (!CompareJsonTokens())
                        {
                            GetPath(out diffAtPath);
                            return false;
                        }

                        // After equal names both readers move to the values. An integer and a
                        // float count as the same type here, so 2 and 2.0 reach the numeric
                        // comparison.
                        if (!reader1.Read() || !reader2.Read() || reader1.TokenType != reader2.TokenType && !(IsNumberType(reader1.TokenType) && IsNumberType(reader2.TokenType)) || !CompareJsonTokens())
                        {
                            GetPath(out diffAtPath);
                            return false;
                        }
                    }
                    else if (IsValueType(reader1.TokenType))
                    {
                        if (!CompareJsonTokens())
                        {
                            GetPath(out diffAtPath);
                            return false;
                        }
                    }

                    // Reports the first text's path when it is on a name or value, otherwise the
                    // second text's path.
                    void GetPath(out string path)
                    {
                        if (reader1.TokenType == JsonToken.PropertyName || IsValueType(reader1.TokenType))
                        {
                            path = reader1.Path;
                        }
                        else
                        {
                            path = reader2.Path;
                        }
                    }

                    // Values equal by Equals pass. Otherwise numbers within 0.0001 of each other
                    // pass: Integer 2 is a long and Float 2.0 a double, so Equals fails but the
                    // difference is 0. Two strings also pass when both parse, with the current
                    // culture, as DateTimeOffset values for the same instant, even if written with
                    // different offsets.
                    bool CompareJsonTokens()
                    {
                        if (reader1.Value == null && reader2.Value != null
                            || reader1.Value != null && !reader1.Value.Equals(reader2.Value))
                        {
                            if ((reader1.TokenType == JsonToken.Float || reader1.TokenType == JsonToken.Integer
                                    || reader2.TokenType == JsonToken.Float || reader2.TokenType == JsonToken.Integer)
                                && Math.Abs(Convert.ToDouble(reader1.Value) - Convert.ToDouble(reader2.Value)) < 0.0001)
                            {
                                // Numbers they are equals (tolerance due to a precision problem)
                            }
                            else if (reader1.TokenType == JsonToken.String && reader2.TokenType == JsonToken.String
                                && DateTimeOffset.TryParse((string)reader1.Value, out var date1)
                                && DateTimeOffset.TryParse((string)reader2.Value, out var date2)
                                && DateTimeOffset.Equals(date1, date2))
                            {
                                // Dates are the same
                            }
                            else
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                } // End while (reader1.Read() && reader2.Read())
            }

            return true;
        }

        /// <summary>
        /// Copies the reading options from Settings so token values (dates kept as strings, float
        /// type, culture) match what the serializer would see. SupportMultipleContent set to false
        /// limits each text to a single root value.
        /// </summary>
        private JsonTextReader GetJsonReader(TextReader textReader)
        {
            var reader = new JsonTextReader(textReader);
            reader.Culture = Settings.Culture;
            reader.DateParseHandling = Settings.DateParseHandling;
            reader.DateFormatString = Settings.DateFormatString;
            reader.DateTimeZoneHandling = Settings.DateTimeZoneHandling;
            reader.FloatParseHandling = Settings.FloatParseHandling;
            reader.MaxDepth = Settings.MaxDepth;
            reader.SupportMultipleContent = false;
            return reader;
        }

        private static int GetIndex(string json, JsonTextReader reader)
        {
            int index = 0;
            for (int line = 1; line < reader.LineNumber; line++)
            {
                index = json.IndexOf('\n', index) + 1;
            }
            return index + reader.LinePosition;
        }

        private bool IsNumberType(JsonToken jsonToken)
        {
            return jsonToken == JsonToken.Integer || jsonToken == JsonToken.Float;
        }

        /// <summary>
        /// Scalar tokens whose values CompareJsonTokens checks. Null and Undefined are not listed,
        /// so they are compared by token type only.
        /// </summary>
        private bool IsValueType(JsonToken jsonToken)
        {
            switch (jsonToken)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Splits a dotted name into segments and drops empty ones.
        /// </summary>
        private IEnumerable<string> GetPathSegments(string propertyName)
        {
            return propertyName.SplitWithoutEmpty('.');
        }

        private IEnumerable<string> GetPathSegments<TModel, TProp>(Expression<Func<TModel, TProp>> expr)
        {
            return GetPathSegments(expr.Body);
        }

        /// <summary>
        /// Builds the dotted path from the expression tree, then splits it. For example, x =&gt;
        /// x.Items[2].Name yields the segments for Items, 2 and Name, with member names taken from
        /// GetPropertyNameFromMemberExpression.
        /// </summary>
        private IEnumerable<string> GetPathSegments(Expression expr)
        {
            return GetPathSegments(expr, true).SplitWithoutEmpty('.');
        }

        /// <summary>
        /// Recurses from the outermost node toward the lambda parameter and puts each parent's path
        /// in front. A bare parameter, as in x =&gt; x, gives an empty path.
        /// </summary>
        private string GetPathSegments(Expression expr, bool firstTime)
        {
            switch (expr.NodeType)
            {
                // Array indexing: the text of the index expression becomes a segment, so a
                // constant index gives its number.
                case ExpressionType.ArrayIndex:
                {
                    var binaryExpression = (BinaryExpression)expr;
                    if (ContinueWithSubPath(binaryExpression.Left.NodeType, false))
                    {
                        return GetPathSegments(binaryExpression.Left, false)
                            + "."
                            + binaryExpression.Right.ToString();
                    }
                    return binaryExpression.Right.ToString();
                }
                // Method call, such as a list or dictionary indexer: the first argument is
                // evaluated to give the key or index segment.
                case ExpressionType.Call:
                {
                    var methodExpr = (MethodCallExpression)expr;
                    if (ContinueWithSubPath(methodExpr.Object.NodeType, false))
                    {
                        return GetPathSegments(methodExpr.Object, false)
                            + "."
                            + GetIndexerInvocation(methodExpr.Arguments[0]);
                    }
                    return GetIndexerInvocation(methodExpr.Arguments[0]);
                }
                // Casts are unwrapped and add no segment.
                case ExpressionType.Convert:
                    return GetPathSegments(((UnaryExpression)expr).Operand, false);
                case ExpressionType.MemberAccess:
                    var memExpr = (MemberExpression)expr;
                    // A member marked JsonIgnore has no place in the JSON, so asking for it
                    // throws.
                    if (memExpr.Member.GetCustomAttributes(typeof(JsonIgnoreAttribute), false).Any())
                    {
                        throw new InvalidOperationException($"Can't access to property '{memExpr.Member.Name}' because it was not serialized");
                    }
                    if (ContinueWithSubPath(memExpr.Expression.NodeType, false))
                    {
                        return GetPathSegments(memExpr.Expression, false) + "." + GetPropertyNameFromMemberExpression(memExpr);
                    }
                    return GetPropertyNameFromMemberExpression(memExpr);
                case ExpressionType.Parameter:
                    if (!firstTime)
                    {
                        return null;
                    }
                    return string.Empty;
                // Any other node kind contributes no path.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Decides whether a parent node still adds segments. The firstTime variant also accepts
        /// Parameter, but every call here passes false, so recursion stops at the lambda parameter.
        /// </summary>
        private bool ContinueWithSubPath(ExpressionType expressionType, bool firstTime)
        {
            if (firstTime)
            {
                return expressionType == ExpressionType.ArrayIndex
                    || expressionType == ExpressionType.Call
                    || expressionType == ExpressionType.Convert
                    || expressionType == ExpressionType.MemberAccess
                    || expressionType == ExpressionType.Parameter;
            }
            return expressionType == ExpressionType.ArrayIndex
                || expressionType == ExpressionType.Call
                || expressionType == ExpressionType.Convert
                || expressionType == ExpressionType.MemberAccess;
        }

        /// <summary>
        /// Evaluates an argument expression, such as a constant or captured variable, by compiling
        /// it into a lambda whose object parameter is unused. The result is formatted with the
        /// invariant culture so the segment text is the same on any machine; index 3 gives 3.
        /// </summary>
        private string GetIndexerInvocation(Expression expression)
        {
            var converted = Expression.Convert(expression, typeof(object));
            var fakeParameter = Expression.Parameter(typeof(object), null);
            var lambda = Expression.Lambda<Func<object, object>>(converted, fakeParameter);
            var func = lambda.Compile();
            return Convert.ToString(func(null), CultureInfo.InvariantCulture);
        }
    }
}
