/*
 * Part of the stand-in for the maker's SwarmCore C# runner: the tier check. Before a compiled program runs, every
 * symbol its own source refers to (types, members, constructors, attributes) is named "Namespace.Type.Member" and
 * held against the rules below. Never, in any tier: processes, code loading, reflection that invokes members or
 * reaches private ones, native interop (also `unsafe` and `extern` code), the registry, the environment, and
 * `dynamic` (which this check cannot see through). The read-only tier also refuses writing files and the network.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SwarmCore.Scripting;

internal static class CSharpProgramPolicy
{
    // A pattern matches its own name and everything inside it; one ending in '*' matches any name it begins.
    private static readonly string[] Harmless =
    [
        "System.Environment.NewLine", "System.Environment.ProcessorCount", "System.Environment.TickCount*",
        "System.Environment.Is64Bit*", "System.Environment.OSVersion", "System.Environment.MachineName",
        "System.Environment.Version", "System.Environment.CurrentManagedThreadId",
        "System.Runtime.InteropServices.RuntimeInformation", "System.Runtime.InteropServices.OSPlatform",
        "System.Runtime.InteropServices.Architecture",
    ];

    private static readonly (string Pattern, string What)[] Never =
    [
        ("System.Diagnostics.Process*", "starting processes"),
        ("System.Reflection.Emit", "code loading"), ("System.Runtime.Loader", "code loading"),
        ("System.Reflection.Assembly.Load*", "code loading"), ("System.Reflection.Assembly.UnsafeLoadFrom", "code loading"),
        ("System.Reflection.Assembly.GetType*", "code loading"), ("System.Reflection.Assembly.GetExportedTypes", "code loading"),
        ("System.Reflection.Assembly.ExportedTypes", "code loading"), ("System.Reflection.Assembly.DefinedTypes", "code loading"),
        ("System.Reflection.Assembly.GetForwardedTypes", "code loading"), ("System.Reflection.Assembly.CreateInstance", "code loading"),
        ("System.Reflection.Module", "code loading"), ("System.AppDomain", "code loading"), ("System.Activator", "code loading"),
        ("System.Type.GetType", "code loading"), ("System.Type.GetTypeFromProgID", "code loading"),
        ("System.Type.GetTypeFromCLSID", "code loading"), ("System.Linq.Expressions.LambdaExpression.Compile", "code loading"),
        ("System.Linq.Expressions.Expression.Compile", "code loading"),
        ("System.Type.InvokeMember", "private reflection"), ("System.Reflection.MethodBase.Invoke", "private reflection"),
        ("System.Reflection.ConstructorInfo.Invoke", "private reflection"), ("System.Reflection.MethodInvoker", "private reflection"),
        ("System.Reflection.ConstructorInvoker", "private reflection"), ("System.Reflection.FieldInfo.SetValue*", "private reflection"),
        ("System.Reflection.PropertyInfo.SetValue", "private reflection"), ("System.Delegate.CreateDelegate", "private reflection"),
        ("System.Reflection.MethodInfo.CreateDelegate", "private reflection"), ("System.Reflection.TypeInfo.Declared*", "private reflection"),
        ("System.Reflection.TypeInfo.GetDeclared*", "private reflection"),
        ("System.Reflection.RuntimeReflectionExtensions.GetRuntime*", "private reflection"),
        ("System.Runtime.CompilerServices.Unsafe*", "private reflection"),
        ("System.Runtime.InteropServices", "native interop"),
        ("Microsoft.Win32", "the registry"),
        ("System.Environment.*", "the environment"),
    ];

    private static readonly (string Pattern, string What)[] ReadOnly =
    [
        ("System.Net", "network access"), ("System.IO.Pipes", "network access"),
        ("System.IO.MemoryMappedFiles", "writing files"), ("System.IO.Path.GetTempFileName", "writing files"),
    ];

    // In the read-only tier these types may only be read: their properties, constructors and the members below.
    private static readonly string[] FileSystemTypes =
    [
        "System.IO.File", "System.IO.FileInfo", "System.IO.Directory", "System.IO.DirectoryInfo", "System.IO.FileSystemInfo",
        "System.IO.RandomAccess", "System.IO.Compression.ZipFile", "System.IO.Compression.ZipFileExtensions",
    ];

    private static readonly string[] ReadingMembers =
        ["Read", "Get", "Enumerate", "Exists", "OpenRead", "OpenText", "Refresh", "ToString", "Equals", ".ctor"];

    private static readonly SymbolDisplayFormat TypeFormat =
        new(typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces);

    /// <summary>The reason the program may not run in this tier, or null when it may.</summary>
    public static string? Check(SemanticModel model, bool readWrite)
    {
        var root = model.SyntaxTree.GetRoot();
        var token = root.DescendantTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.UnsafeKeyword) || t.IsKind(SyntaxKind.ExternKeyword));
        if (token != default)
        {
            return Refusal("native interop", $"'{token.Text}' code", token.GetLocation(), anyTier: true);
        }

        foreach (var node in root.DescendantNodes())
        {
            var info = model.GetSymbolInfo(node);
            var symbol = info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
            if (node is ExpressionSyntax expression && symbol is not ITypeSymbol)
            {
                var type = model.GetTypeInfo(expression);
                if (type.Type?.TypeKind == TypeKind.Dynamic)
                {
                    return Refusal("dynamic binding", "dynamic", node.GetLocation(), anyTier: true);
                }
                // Binding flags must be constant and without NonPublic (32), so no private member can be reached.
                if ((type.ConvertedType ?? type.Type)?.ToDisplayString() == "System.Reflection.BindingFlags"
                    && (model.GetConstantValue(expression) is not { HasValue: true, Value: { } flags } || (Convert.ToInt64(flags) & 32) != 0))
                {
                    return Refusal("private reflection", "BindingFlags " + node, node.GetLocation(), anyTier: true);
                }
            }

            var key = symbol is null ? "" : Key(symbol);
            if (key.Length == 0 || Harmless.Any(pattern => Matches(key, pattern)))
            {
                continue;
            }
            if (Never.FirstOrDefault(rule => Matches(key, rule.Pattern)).What is { } never)
            {
                return Refusal(never, key, node.GetLocation(), anyTier: true);
            }
            if (!readWrite && (ReadOnly.FirstOrDefault(rule => Matches(key, rule.Pattern)).What ?? WritesFiles(node, symbol!, key, model)) is { } what)
            {
                return Refusal(what, key, node.GetLocation(), anyTier: false);
            }
        }
        return null;
    }

    private static string? WritesFiles(SyntaxNode node, ISymbol symbol, string key, SemanticModel model)
    {
        var type = FileSystemTypes.FirstOrDefault(name => key.StartsWith(name + ".", StringComparison.Ordinal));
        var member = type is null ? null : key[(type.Length + 1)..];
        var writes = symbol is IPropertySymbol
            ? member is not null && node.Parent is AssignmentExpressionSyntax assignment && assignment.Left == node
            : member is not null && !ReadingMembers.Any(name => member.StartsWith(name, StringComparison.Ordinal));
        if (!writes && symbol is IMethodSymbol method)
        {
            var typeName = method.ContainingType.Name;
            var ns = method.ContainingNamespace?.ToDisplayString() ?? "";
            var xml = ns.StartsWith("System.Xml", StringComparison.Ordinal);
            var takesText = method.Parameters.Any(p => p.Type.SpecialType == SpecialType.System_String);
            writes = method.MethodKind == MethodKind.Constructor
                ? (typeName == "FileStream" && !OpensForReading(node, model))
                  || (typeName.EndsWith("Writer", StringComparison.Ordinal) && (xml || ns == "System.IO") && takesText)
                : xml && method.Name is "Save" or "Create" && takesText;
        }
        return writes ? "writing files" : null;
    }

    // A FileStream is allowed in the read-only tier only when it is opened with a constant FileAccess.Read.
    private static bool OpensForReading(SyntaxNode node, SemanticModel model) =>
        node is BaseObjectCreationExpressionSyntax { ArgumentList: { } arguments }
        && arguments.Arguments.Any(argument => model.GetTypeInfo(argument.Expression).Type?.Name == "FileAccess"
                                               && model.GetConstantValue(argument.Expression).Value is 1);

    private static string Key(ISymbol symbol) => symbol switch
    {
        INamedTypeSymbol type => type.OriginalDefinition.ToDisplayString(TypeFormat),
        IMethodSymbol { ReducedFrom: { } extension } => Key(extension),
        IMethodSymbol or IPropertySymbol or IFieldSymbol or IEventSymbol when symbol.ContainingType is { } owner =>
            Key(owner) + "." + symbol.Name,
        _ => "",
    };

    private static bool Matches(string key, string pattern) => pattern.EndsWith('*')
        ? key.StartsWith(pattern[..^1], StringComparison.Ordinal)
        : key == pattern || key.StartsWith(pattern + ".", StringComparison.Ordinal);

    private static string Refusal(string what, string name, Location location, bool anyTier) =>
        $"{what} is not allowed {(anyTier ? "in any tier" : "in the read-only tier")}: {name} " +
        $"(line {location.GetLineSpan().StartLinePosition.Line + 1})";
}
