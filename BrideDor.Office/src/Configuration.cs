/*
 * Sets the shared product and WebView2 data-folder settings for either the Outlook or the Word
 * add-in, runs the MelmeFen configuration, and then registers the Office-specific service
 * implementations in the default SimpleIoc container.
 */
using PRITENO.UI;
using BrideDor.PritenoService;
using BrideDor.Rephrase;
using MelmeFen;
using PRITENOServiceShared;
using GalaSoft.MvvmLight.Ioc;

namespace BrideDor
{
    public static class Configuration
    {
        public static void Configure(bool isOutlook)
        {
            PritenoConfig.Product = isOutlook ? PRITENOProduct.OutlookPlugin : PRITENOProduct.WordPlugin;
            PritenoConfig.WebView2UserDataFolder = System.IO.Path.Combine(PritenoConfig.AppDataFolderPath, "WebView2-Office");
            MelmeFen.Configuration.Configure();
             SimpleIoc.Default.Register<IMouseListenerFactory, MouseListenerFactory>();
            // A factory is used here because the constructor is private, so every resolve returns
            // the one shared KeyboardMonitor instance.
            SimpleIoc.Default.Register<IKeyboardMonitor>(() => KeyboardMonitor.Instance);
            SimpleIoc.Default.Register<ILightDismissManager, OfficeLightDismissManager>();
            SimpleIoc.Default.Register<ITextService, TextService>();
            SimpleIoc.Default.Register<IDocumentTypeService, DocumentTypeService>();
        }
    }
}
