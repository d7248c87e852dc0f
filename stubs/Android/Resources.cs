// Stand-in for the compiled resource table: reads the app's Resources/ folder and its generated Resource ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Host
{
    public sealed class ResourceTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        private readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string, string), int> byName = new Dictionary<(string, string), int>();
        private readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();
        private readonly Dictionary<string, XDocument> files = new Dictionary<string, XDocument>();
        public string Folder { get; }

        public ResourceTable(Assembly app, string folder)
        {
            Folder = folder;
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedTypes().Any(n => n.Name == "Id"));
            foreach (var kind in resource?.GetNestedTypes() ?? Type.EmptyTypes)
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    int id = (int)field.GetRawConstantValue();
                    byId[id] = (kind.Name, field.Name);
                    byName[(kind.Name, field.Name)] = id;
                }
            if (Directory.Exists(Path.Combine(folder, "values")))
                foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements())
                        if (e.Attribute("name") != null)
                            values[KindOf(e.Name.LocalName) + "/" + ((string)e.Attribute("name")).Replace('.', '_')] = e;
        }

        private static string KindOf(string element) => element switch
        {
            "string" => "String", "string-array" => "Array", "integer-array" => "Array", "array" => "Array",
            "color" => "Color", "dimen" => "Dimension", "style" => "Style", "integer" => "Integer", "bool" => "Boolean", _ => element
        };

        public string NameOf(int id) => byId.TryGetValue(id, out var n) ? n.Name : null;
        public int IdOf(string kind, string name) => byName.TryGetValue((kind, name.Replace('.', '_')), out var id) ? id : 0;

        /// <summary>Resolves a reference such as "@+id/name", "@string/name" or "@android:id/text1" to an id.</summary>
        public int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@') return 0;
            var parts = reference.TrimStart('@', '+').Split('/');
            if (parts.Length != 2) return 0;
            // The android: prefix is dropped, so "@android:id/text1" looks up text1 among the
            // app's own generated ids and gives 0 when the app has none; Android resolves such
            // references to the framework's own ids instead.
            var kind = parts[0].Replace("android:", "");
            kind = kind switch { "id" => "Id", "string" => "String", "layout" => "Layout", "drawable" => "Drawable", "color" => "Color", "dimen" => "Dimension", "style" => "Style", "xml" => "Xml", "menu" => "Menu", "array" => "Array", "mipmap" => "Mipmap", _ => kind };
            return IdOf(kind, parts[1]);
        }

        public XDocument File(string folder, int id)
        {
            var name = NameOf(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var key = folder + "/" + name;
            if (!files.TryGetValue(key, out var doc))
            {
                var path = Path.Combine(Folder, folder, name + ".xml");
                if (!System.IO.File.Exists(path)) throw new Android.Content.Res.Resources.NotFoundException(key);
                files[key] = doc = XDocument.Load(path);
            }
            return doc;
        }

        private XElement Value(string kind, int id)
        {
            var name = NameOf(id);
            if (name == null || !values.TryGetValue(kind + "/" + name, out var e))
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return e;
        }

        public static string Unescape(string text) => text.Trim().Trim('"').Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\@", "@");

        public string String(int id) => Text(Unescape(Value("String", id).Value));
        public string[] Array(int id) => Value("Array", id).Elements("item").Select(i => Text(Unescape(i.Value))).ToArray();
        public int Color(int id) => ParseColor(Value("Color", id).Value.Trim());
        /// <summary>
        /// Only the leading digits and dots are read, so "16dp" gives 16 and the unit is ignored;
        /// Android's getDimension converts dp and sp values to pixels using the display metrics.
        /// </summary>
        public float Dimension(int id) => float.Parse(new string(Value("Dimension", id).Value.Trim().TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), CultureInfo.InvariantCulture);

        /// <summary>The text of a literal or of a "@string/..." reference.</summary>
        public string Text(string value)
        {
            if (value != null && value.StartsWith("@string/")) return String(Resolve(value));
            if (value != null && value.StartsWith("@color/")) return value;
            return value;
        }

        public int ColorValue(string value) => value.StartsWith("@") ? Color(Resolve(value)) : ParseColor(value);

        public static int ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint value = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6) value |= 0xff000000;
            return unchecked((int)value);
        }
    }
}
