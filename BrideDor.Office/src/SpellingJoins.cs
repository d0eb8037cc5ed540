// One name for each thing spelled two ways in this assembly (Pwa… and Priteno…), and the namespaces some files import without using a type from them.
global using PwaSettings = BrideDor.PritenoSettings;
global using IPritenoService = BrideDor.PwaService.IPwaService;
global using PritenoApiFactory = BrideDor.PwaService.PwaApiFactory;
global using BrideDor.PwaService;

namespace BrideDor.Dialogs { }
namespace BrideDor.Enums { }
namespace BrideDor.Implementation { }
namespace BrideDor.Loggers { }
namespace BrideDor.MainWindow.Messages { }
namespace BrideDor.PritenoService.Models.EditorService { }
namespace BrideDor.Utils.Experiment { }
namespace BrideDor.ViewModels.WordFrequency { }
namespace BrideDor.Wizard { }
namespace MelmeFen.HighlightsOverlay.Events { }
namespace MelmeFen.HighlightsOverlay.Interfaces { }
namespace MelmeFen.PritenoService.Models.Context { }
namespace MelmeFen.PritenoService.Models.RectViewer { }
namespace MelmeFen.RebindHighlights { }
namespace MelmeFen.Spark.ViewModel { }
namespace MelmeFen.TexteditorInterfaces { }
namespace MelmeFen.Widgets { }
namespace StrongGrammar.Modules.CheckApi.Api { }
