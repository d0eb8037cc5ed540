// One name for each thing spelled two ways in this assembly (Pwa… and Priteno…), and the namespaces some files import without using a type from them.
global using PwaSettings = BrideDor.PritenoSettings;
global using IPritenoService = BrideDor.PwaService.IPwaService;
global using PritenoApiFactory = BrideDor.PwaService.PwaApiFactory;
global using SettingsPritenoViewModel = BrideDor.ViewModels.SettingsPwa.SettingsPwaViewModel;
global using BrideDor.ViewModels.SettingsPriteno;
global using SettingsWordCloud = BrideDor.ViewModels.WordCloud.SettingsWordCloud;

global using PwaConfig = MelmeFen.PritenoConfig;
global using PWAProduct = PRITENOServiceShared.PRITENOProduct;
global using PwaReport = PRITENOServiceShared.PritenoReport;
global using BrideDor.PwaService;

namespace BrideDor.Views.Controls { public class PritenoWebView2 : PwaWebView2 { } }
namespace BrideDor { public partial class PritenoSettings { public string PwaServiceBasePath => PritenoServiceBasePath; public string PwaWebsitePath => PritenoWebsitePath; } }

namespace BrideDor.Dashboard { }
namespace BrideDor.FeatureGate { }
namespace BrideDor.Hooks { }
namespace BrideDor.Logging { }
namespace BrideDor.Managers { }
namespace BrideDor.Real_Time { }
namespace BrideDor.Real_time.Spelling { }
namespace BrideDor.Services { }
namespace BrideDor.Settings { }
namespace BrideDor.Stategies.Product { }
namespace BrideDor.Tracking { }
namespace BrideDor.UIIntegration.Commands { }
namespace BrideDor.Utils.Analytics { }
namespace BrideDor.Utils.Office { }
namespace BrideDor.Utils.Routing { }
namespace BrideDor.Utils.Settings { }
namespace BrideDor.ViewModels.Consistency { }
namespace BrideDor.ViewModels.Help { }
namespace BrideDor.ViewModels.Real_time.Tags.Open { }
namespace BrideDor.ViewModels.Sidebar.Analysis { }
namespace BrideDor.ViewModels.Sidebar.CategoryVisuals { }
namespace BrideDor.ViewModels.Sidebar.StyleChecker { }
namespace BrideDor.ViewModels.Sidebar.Toolbox { }
namespace BrideDor.ViewModels.Tags { }
namespace BrideDor.Views.AACommon { }
namespace BrideDor.Views.Login { }
namespace BrideDor.Views.Office { }
namespace BrideDor.Views.Onboarding.Ribbon { }
namespace BrideDor.Views.Sidebar.Toolbox { }
namespace BrideDor.Views.Wpf { }
namespace MelmeFen.Models.Settings { }
namespace MelmeFen.OptionsDialog { }
namespace MelmeFen.SDK { }
namespace MelmeFen.Utils.Extensions { }
namespace MelmeFen.ViewModels.Rephrase { }
namespace MelmeFen.ViewModels.TextSuggestions { }
namespace MelmeFen.ViewModels.Writing { }
namespace MelmeFen.Views { }
namespace BrideDor.PritenoService { public class PritenoService : BrideDor.PwaService.PwaService { } }
namespace BrideDor.Views.PopupWindow { public class RealtimeHighlightControl : BrideDor.Views.RealtimeHighlightControl { } }
