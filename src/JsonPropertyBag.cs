/*
 * Presents each top-level key of a JsonObject as an editable row in a PropertyGrid by implementing
 * ICustomTypeDescriptor. GetProperties builds new descriptors on every call, one per key. Each
 * descriptor holds the same JsonObject and reads and writes it directly, so edits change the
 * caller's object in place. A descriptor picks a list editor for multi-value fields, or a
 * drop-down converter when ValueDomains gives the key a non-empty domain. Names, categories and
 * descriptions come from Loc and fall back to the key.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text.Json.Nodes;

namespace ChartManager;

/// <summary>动态 JSON 属性的 PropertyGrid 源：列表字段用 <see cref="StringListEditor"/>，
/// 带选项域的字段用 <see cref="DomainConverter"/> 提供下拉。</summary>
internal sealed class JsonPropertyBag : ICustomTypeDescriptor
{
    private readonly JsonObject json;

    public JsonPropertyBag(JsonObject json) => this.json = json;

    public AttributeCollection GetAttributes() => AttributeCollection.Empty;
    public string? GetClassName() => null;
    public string? GetComponentName() => null;
    public TypeConverter GetConverter() => new TypeConverter();
    public EventDescriptor? GetDefaultEvent() => null;
    public PropertyDescriptor? GetDefaultProperty() => null;
    public object? GetEditor(Type editorBaseType) => null;
    public EventDescriptorCollection GetEvents(Attribute[]? attributes) => EventDescriptorCollection.Empty;
    public EventDescriptorCollection GetEvents() => EventDescriptorCollection.Empty;
    /// <summary>
    /// The descriptors ignore the component argument and use their captured JsonObject, so
    /// returning the bag itself is enough.
    /// </summary>
    public object GetPropertyOwner(PropertyDescriptor? pd) => this;
    public PropertyDescriptorCollection GetProperties(Attribute[]? attributes) => GetProperties();
    /// <summary>
    /// Rows follow the key order of the JsonObject; the grid may re-sort them by category.
    /// </summary>
    public PropertyDescriptorCollection GetProperties() =>
        new(json.Select(item => new JsonNodePropertyDescriptor(json, item.Key)).Cast<PropertyDescriptor>().ToArray());

    /// <summary>航站属性按功能分类，分类本身也本地化。</summary>
    private static string CategoryKeyFor(string key) => key switch
    {
        "icao_airport_identifier" or "iata_airport_designator" or "name" or "city" or "state_province_code"
            or "state_province_name" or "country_code" or "country_name" or "icao_code" => "cat.identity",
        "longitude" or "elevation" or "time_zone" or "latitude" or "magnetic_variation" or "longest_runway"
            or "datum_code" => "cat.position",
        "airport_type" or "fuel_types" or "oxygen" or "beacon" or "repairs" or "customs" or "landing_fee"
            or "jet_starting_unit" or "precision_airport" => "cat.services",
        "std_charts" or "cao_charts" or "vfr_charts" => "cat.charts",
        "parsed_cycle" or "revision_date" => "cat.meta",
        _ => "cat.other",
    };

    /// <summary>把 JSON 的一个字段作为 PropertyGrid 的一行。</summary>
    private sealed class JsonNodePropertyDescriptor : PropertyDescriptor
    {
        private readonly JsonObject owner;
        private readonly string key;
        /// <summary>
        /// At most one of these two is set: a multi-value field gets the list editor and skips the
        /// domain check.
        /// </summary>
        private readonly StringListEditor? listEditor;
        private readonly TypeConverter? domainConverter;

        public JsonNodePropertyDescriptor(JsonObject owner, string key) : base(key, null)
        {
            this.owner = owner;
            this.key = key;
            if (ValueDomains.IsMultiValueAirportField(key))
            {
                listEditor = new StringListEditor();
                return;
            }
            // An empty domain leaves domainConverter null, so the field edits as free text.
            if (ValueDomains.ForAirportField(key) is var domain && domain.Count > 0)
                domainConverter = new DomainConverter(domain, ValueDomains.IsExclusiveAirportField(key));
        }

        public override Type ComponentType => typeof(JsonPropertyBag);
        public override bool IsReadOnly => false;
        /// <summary>
        /// Without a "field." entry the raw JSON key is shown.
        /// </summary>
        public override string DisplayName => Loc.Has("field." + key) ? Loc.T("field." + key) : key;
        /// <summary>
        /// Loc.T returns the key itself when it is missing, so an untranslated category shows as
        /// text such as "cat.other".
        /// </summary>
        public override string Category => Loc.T(CategoryKeyFor(key));
        public override string Description =>
            (Loc.Has("desc." + key) && !string.IsNullOrEmpty(Loc.T("desc." + key))) ? key + " - " + Loc.T("desc." + key) : key;

        public override TypeConverter Converter => domainConverter ?? base.Converter;

        public override object? GetEditor(Type editorBaseType)
            => listEditor != null && editorBaseType == typeof(UITypeEditor) ? listEditor : base.GetEditor(editorBaseType);

        /// <summary>
        /// Only a current JSON true/false is typed as bool, so the grid shows a true/false choice;
        /// every other value, including numbers, is edited as a string.
        /// </summary>
        public override Type PropertyType => owner[key] is JsonValue v && v.TryGetValue(out bool _) ? typeof(bool) : typeof(string);
        public override bool CanResetValue(object? component) => false;
        public override void ResetValue(object? component) { }
        public override bool ShouldSerializeValue(object? component) => true;

        public override object? GetValue(object? component)
        {
            if (owner[key] is JsonValue item && item.TryGetValue(out bool b)) return b;
            // A missing key or JSON null gives ""; arrays are joined with commas and no spaces, so
            // ["A","B"] becomes "A,B"; nested objects appear as raw JSON text.
            return owner[key] switch
            {
                null => "",
                JsonArray array => string.Join(",", array.Select(item => item?.ToString() ?? "")),
                JsonValue value => value.ToString(),
                var value => value.ToJsonString(),
            };
        }

        public override void SetValue(object? component, object? value)
        {
            var text = value?.ToString() ?? "";
            if (owner[key] is JsonValue)
            {
                // A scalar is retyped from the text in the order bool, int, double, string, so "5"
                // entered into a string field is stored as the number 5. Parsing uses the invariant
                // culture, as the grid shows numbers in JSON form.
                if (bool.TryParse(text, out bool b)) owner[key] = b;
                else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) owner[key] = i;
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) owner[key] = d;
                else owner[key] = text;
            }
            else if (owner[key] is JsonArray)
            {
                // Every element is stored as a string, so "1, 2" becomes ["1","2"], and blank text
                // gives an empty array.
                var array = new JsonArray();
                foreach (var item in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    array.Add(JsonValue.Create(item));
                owner[key] = array;
            }
            else
            {
                // Reached for null and nested object values alike: blank text stores JSON null,
                // and any other text replaces the value with a string.
                if (string.IsNullOrWhiteSpace(text)) owner[key] = null;
                else owner[key] = text;
            }
            // Raises the descriptor's change notification to any handlers added for this property.
            OnValueChanged(component, EventArgs.Empty);
        }
    }
}
