// Namespaces that the parts import but whose types they no longer use; each needs one type for its using line to compile.
namespace MelmeFen.SDK { internal static class NamespaceAnchor { } }
namespace MelmeFen.PritenoService.Models.RectViewer { internal static class NamespaceAnchor { } }
namespace MelmeFen.PritenoService.Models.Context { internal static class NamespaceAnchor { } }
namespace MelmeFen.RebindHighlights { internal static class NamespaceAnchor { } }
namespace MelmeFen.Widgets { internal static class NamespaceAnchor { } }
namespace MelmeFen.Views { internal static class NamespaceAnchor { } }
namespace MelmeFen.ViewModels.TextSuggestions { internal static class NamespaceAnchor { } }
namespace MelmeFen.ViewModels.Writing { internal static class NamespaceAnchor { } }
namespace MelmeFen.ViewModels.Rephrase { internal static class NamespaceAnchor { } }
namespace MelmeFen.Spark { internal static class NamespaceAnchor { } }
namespace MelmeFen.Spark.ViewModel { internal static class NamespaceAnchor { } }
namespace MelmeFen.OptionsDialog { internal static class NamespaceAnchor { } }
namespace MelmeFen.Models.Settings { internal static class NamespaceAnchor { } }
namespace MelmeFen.HighlightsOverlay.Interfaces { internal static class NamespaceAnchor { } }
namespace MelmeFen.HighlightsOverlay.Events { internal static class NamespaceAnchor { } }
