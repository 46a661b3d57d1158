// Stand-in for the AvalonEdit editor control (not served by any registry here): namespaces that the
// program imports without using a type from them.
namespace ICSharpCode.AvalonEdit.Highlighting { internal static class NamespaceMarker { } }
namespace ICSharpCode.AvalonEdit.Highlighting.Xshd { internal static class NamespaceMarker { } }
namespace ICSharpCode.AvalonEdit.Folding { internal static class NamespaceMarker { } }
namespace ICSharpCode.AvalonEdit.CodeCompletion { internal static class NamespaceMarker { } }
