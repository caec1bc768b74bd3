/*
 * Holds a tree of nodes, where each node keeps string leaf values and named child nodes, and maps
 * that tree onto .NET objects by reflection. Lookups walk slash-separated paths one segment at a
 * time through child nodes. Mapping either fills the settable properties of a new instance or
 * gathers arguments for a type's first public constructor. Both send each member through
 * ParseName, which picks a value using the member's OverviewPath attribute and recurses into child
 * nodes through a generic call for nested types. Leaf text is converted to double, string or int,
 * and a generated resource class supplies exception message text.
 */
using SourceUtils.Attributes;
using SourceUtils.Demo.Extensions;
using SourceUtils.Serializer;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace SourceUtils.Data
{
    public class VdfData
    {
        public VdfData() { }
        public Dictionary<string, string> Data { get; init; } = new Dictionary<string, string>();
        public Dictionary<string, VdfData> SubData { get; init; } = new Dictionary<string, VdfData>();

        /// <summary>
        /// Uses the dictionary's exact key match and throws KeyNotFoundException when the key is
        /// missing, unlike the case-optional Try methods below.
        /// </summary>
        public VdfData this[string key]
        {
            get { return SubData[key]; }
        }
        /// <summary>
        /// Shared instance that the mapping methods fall back to when no options are passed.
        /// </summary>
        public static readonly VdfSerializerOptions DefaultOptions = new VdfSerializerOptions();

        /// <summary>
        /// Recursive: the first segment picks a child, and the remaining segments are rejoined and
        /// resolved on that child until the path is empty. For example, "a/b" resolves child "a",
        /// then "b" on it, then "" returns that node.
        /// </summary>
        public bool TryGetPath(string path, [NotNullWhen(true)] out VdfData? data, bool ignoreCase = false)
        {
            if (path == "")
            {
                data = this;
                return true;
            }
            var splits = path.Split('/');
            return TryGetValue(splits[0], out data, ignoreCase) && data.TryGetPath(string.Join("/", splits.Skip(1)), out data, ignoreCase);
        }
        public bool TryGetValue(string path, [NotNullWhen(true)] out VdfData? data, bool ignoreCase = false)
        {
            // Linear scan instead of a dictionary lookup, so the comparison can be
            // case-insensitive. A miss yields the default pair, whose Value is null. With
            // ignoreCase, the first matching key in enumeration order wins.
            data = SubData.FirstOrDefault(kvp => kvp.Key.Equals(path, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture)).Value;
            return data != null;
        }
        public bool TryGetData(string path, [NotNullWhen(true)] out string? data, bool ignoreCase = false)
        {
            data = Data.FirstOrDefault(kvp => kvp.Key.Equals(path, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture)).Value;
            return data != null;
        }

        /// <summary>
        /// Maps the first child node and passes its key along, so a member with an empty path
        /// receives that node's name.
        /// </summary>
        public T? SerializeTo<T>(VdfSerializerOptions? options = null) where T : new()
        {
            var s = SubData.FirstOrDefault();
            return s.Value.SerializeToMembers<T>(options, s.Key);
        }

        public T? SerializeToRecord<T>(VdfSerializerOptions? options = null)
        {
            // The single-constructor rule is checked only here; SerializeToConstructor and its
            // nested calls just take the first constructor.
            if (typeof(T).GetConstructors().Length != 1)
            {
                throw new NotImplementedException("Only 1 Constructor is supported for serializing");
            }

            var s = SubData.FirstOrDefault();
            return s.Value.SerializeToConstructor<T>(options, s.Key);
        }
        public T? SerializeToConstructor<T>(VdfSerializerOptions? options = null, string? key = null)
        {
            options ??= DefaultOptions;
            var constructor = typeof(T).GetConstructors().First();
            List<object?> parameters = new List<object?>();
            foreach (var p in constructor.GetParameters())
            {
                var pathAttribute = p.GetOverviewPathAttribute();

                // Name precedence: the attribute name first, then the parameter name when
                // IncludeAllProperties is set, otherwise null.
                var pathName = pathAttribute?.Name ?? (options.IncludeAllProperties ? p.Name : null);

                // Only Nullable<T> value types count as optional here. Reference-type parameters
                // such as string are treated as required, so missing data for them throws.
                var isNullable = Nullable.GetUnderlyingType(p.ParameterType) != null;
                if (pathName == null && !isNullable)
                {
                    throw new VdfSerializerException($"{p.Name} missing Path, but required by constructor");
                }

                var parsedParam = ParseName(p.ParameterType, pathName, key, pathAttribute, options, ParseChildren);
                if (parsedParam == null && !isNullable)
                {
                    throw new VdfSerializerException($"{pathName} missing in data, but required by constructor");
                }

                parameters.Add(parsedParam);
            }
            // Arguments are passed in declared parameter order, matching the order collected
            // above.
            var instance = Activator.CreateInstance(typeof(T), parameters.ToArray());
            if (instance is T eventData)
            {
                return eventData;
            }
            throw new InvalidOperationException($"Could not create instance of {typeof(T).Name}");

            // Calls SerializeToConstructor generically for a runtime type, with the captured
            // options. It passes a null key, so an empty path inside a nested node is looked up as
            // a literal key instead of binding to a node name.
            object? ParseChildren(Type t, VdfData data)
            {
                var method = typeof(VdfData).GetMethod(nameof(SerializeToConstructor));
                if (method == null)
                {
                    throw new InvalidOperationException(ExceptionMessages.SerializeMembers);
                }
                var generic = method.MakeGenericMethod(t);
                return generic.Invoke(data, new object?[] { options, null });
            }
        }
        public T? SerializeToMembers<T>(VdfSerializerOptions? options = null, string? key = null) where T : new()
        {
            options ??= DefaultOptions;
            var obj = new T();
            foreach (var propertyInfo in typeof(T).GetProperties())
            {
                var pathAttribute = propertyInfo.GetOverviewPathAttribute();

                var pathName = pathAttribute?.Name ?? (options.IncludeAllProperties ? propertyInfo.Name : null);
                var parsedProp = ParseName(propertyInfo.PropertyType, pathName, key, pathAttribute, options, ParseChildren);

                // A null result leaves the property at whatever value the new instance already
                // holds.
                if (parsedProp != null)
                {
                    propertyInfo.SetValue(obj, parsedProp);
                }
            }
            return obj;

            object? ParseChildren(Type t, VdfData data)
            {
                var method = typeof(VdfData).GetMethod(nameof(SerializeToMembers));
                if (method == null)
                {
                    throw new InvalidOperationException(ExceptionMessages.SerializeMembers);
                }
                var generic = method.MakeGenericMethod(t);
                return generic.Invoke(data, new object?[] { options, null });
            }
        }

        /// <summary>
        /// Branch order matters: an empty path binds the key, dictionary attributes collect indexed
        /// keys, slash paths descend into child nodes, and anything else is a leaf lookup. Only the
        /// key and leaf results reach the type conversion at the end.
        /// </summary>
        private object? ParseName(Type targetType, string? pathName, string? key, OverviewPathAttribute? pathAttribute, VdfSerializerOptions options, Func<Type, VdfData, object?> ParseChildren)
        {
            if (pathName == null)
            {
                return null;
            }
            object? parsedParam = null;
            if (pathName == "" && key != null)
            {
                parsedParam = key;
            }
            else if (pathAttribute?.Type == OverviewPathType.Dictionary && pathAttribute.Min != null && pathAttribute.Max != null)
            {
                var dictionary = new Dictionary<int, string>();
                parsedParam = dictionary;
                for (int i = pathAttribute.Min.Value; i <= pathAttribute.Max.Value; i++)
                {
                    var path = string.Format(pathAttribute.Name, i);
                    if (TryGetData(path, out var data, options.IgnoreCase))
                    {
                        dictionary.Add(i, data);
                    }
                }
                return parsedParam;
            }
            else if (pathName.Contains('/') && TryGetPath(pathName, out var subData, options.IgnoreCase))
            {
                parsedParam = ParseChildren(targetType, subData);
                if (parsedParam == null)
                {
                    throw new SerializationException("Unable to parse subdata");
                }
                return parsedParam;
            }
            else
            {
                if (TryGetData(pathName, out var data, options.IgnoreCase))
                {
                    parsedParam = data;
                }
            }
            if (parsedParam == null)
            {
                return null;
            }
            // Double is tried first, so targets that accept a double (double, double?, object) get
            // a number whenever the text parses. NumberStyles.Any accepts forms such as "1,000"
            // (1000) and "1e3" (1000).
            if (targetType.IsAssignableFrom(typeof(double)) && double.TryParse(parsedParam.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleData))
            {
                return doubleData;
            }
            else if (targetType.IsAssignableFrom(typeof(string)))
            {
                return parsedParam;
            }
            else if (targetType.IsAssignableFrom(typeof(int)) && int.TryParse(parsedParam.ToString(), out var intData))
            {
                return intData;
            }
            // Also reached when an int or double target receives text that does not parse.
            throw new VdfSerializerException(string.Format(ExceptionMessages.UnsupportedType, targetType));
        }
    }

    /// <summary>
    /// Resource accessor for the exception message strings embedded under
    /// "SourceUtils.ExceptionMessages".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ExceptionMessages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ExceptionMessages()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on first access and reused afterwards.
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceUtils.ExceptionMessages", typeof(ExceptionMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each message property looks up its string at call time, using the culture set above.
        /// </summary>
        internal static string InvalidBracket
        {
            get
            {
                return ResourceManager.GetString("InvalidBracket", resourceCulture);
            }
        }

        internal static string InvalidCharacter
        {
            get
            {
                return ResourceManager.GetString("InvalidCharacter", resourceCulture);
            }
        }

        internal static string InvalidQuotationEnd
        {
            get
            {
                return ResourceManager.GetString("InvalidQuotationEnd", resourceCulture);
            }
        }

        internal static string NoHeaderSubData
        {
            get
            {
                return ResourceManager.GetString("NoHeaderSubData", resourceCulture);
            }
        }

        internal static string SerializeMembers
        {
            get
            {
                return ResourceManager.GetString("SerializeMembers", resourceCulture);
            }
        }

        internal static string UnsupportedType
        {
            get
            {
                return ResourceManager.GetString("UnsupportedType", resourceCulture);
            }
        }

        internal static string UnusedHeader
        {
            get
            {
                return ResourceManager.GetString("UnusedHeader", resourceCulture);
            }
        }
    }
}
