// One name for each thing spelled two ways in this assembly (Pwa… and Priteno…), and the namespaces some files import without using a type from them.
global using BrideDor.PwaService;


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
