// Stand-in for .NET MAUI's XAML loader: builds the elements of an embedded .xaml file; types in the
// MAUI namespace come from this library, others from their xmlns "clr-namespace:…;assembly=…".
using System.Collections;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls;

internal static class Xaml
{
    private const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
    private const string XNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

    public static void Load(object root)
    {
        Type type = root.GetType();
        using Stream stream = type.Assembly.GetManifestResourceStream(type.FullName + ".xaml")
            ?? throw new InvalidOperationException($"{type.FullName}.xaml ist nicht eingebettet.");
        Fill(root, XElement.Load(stream));
    }

    private static void Fill(object target, XElement element)
    {
        foreach (XAttribute attribute in element.Attributes())
        {
            // Attribute values are set as plain strings, with no type conversion, while MAUI's
            // XAML converts them to the property's type.
            if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != XNamespace)
                Property(target, attribute.Name.LocalName).SetValue(target, Value(attribute.Value, element));
        }

        foreach (XElement child in element.Elements())
        {
            string name = child.Name.LocalName;
            if (!name.Contains('.'))
            {
                Property(target, "Content").SetValue(target, Create(child));
                continue;
            }

            var property = Property(target, name[(name.IndexOf('.') + 1)..]);
            foreach (XElement item in child.Elements())
            {
                if (property.GetValue(target) is IList list) list.Add(Create(item));
                else property.SetValue(target, Create(item));
            }
        }
    }

    private static object Create(XElement element)
    {
        object created = Activator.CreateInstance(Resolve(element.Name))!;
        Fill(created, element);
        return created;
    }

    private static object Value(string text, XElement scope)
    {
        // Only x:Type is read as a markup extension here; other braced values, such as bindings,
        // stay literal text, while MAUI evaluates them.
        if (!text.StartsWith("{x:Type ", StringComparison.Ordinal)) return text;
        string[] name = text[8..^1].Trim().Split(':');
        return Resolve(scope.GetNamespaceOfPrefix(name[0])! + name[1]);
    }

    private static Type Resolve(XName name)
    {
        if (name.NamespaceName == MauiNamespace)
            return typeof(Xaml).Assembly.GetExportedTypes().Single(t => t.Name == name.LocalName);

        // clr-namespace:Dalrerix.Shared;assembly=Dalrerix.Shared
        string[] parts = name.NamespaceName.Split(';');
        return Type.GetType($"{parts[0]["clr-namespace:".Length..]}.{name.LocalName}, {parts[1]["assembly=".Length..]}",
            throwOnError: true)!;
    }

    private static System.Reflection.PropertyInfo Property(object target, string name) =>
        target.GetType().GetProperty(name)
            ?? throw new InvalidOperationException($"{target.GetType().Name} hat keine Eigenschaft {name}.");
}
