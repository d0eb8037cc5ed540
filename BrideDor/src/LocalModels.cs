using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AppDomainToolkit;
using Newtonsoft.Json;
using TelroRia.SDK.Model;
using PRITENOLocalModels;

namespace BrideDor
{
    internal static class LocalModels
    {
        private const string LocalModelsName = "PRITENOLocalModels";

        private static readonly Lazy<bool> _available = new Lazy<bool>(() =>
        {
            try
            {
                var localModelsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProWritingAid");
                var localModelsAssemblyPath = Path.Combine(localModelsPath, $"{LocalModelsName}.dll");
                return File.Exists(localModelsAssemblyPath);
            }
            catch
            {
                return false;
            }
        });

        private static readonly Lazy<AppDomain> _appDomain = new Lazy<AppDomain>(CreateAppDomain);

        public static bool Available => _available.Value;

        public static TextAnalysisResponse Analyze(TextAnalysisRequest request)
        {
            var localModels = (ILocalTextService)_appDomain.Value.CreateInstanceAndUnwrap(LocalModelsName, "PRITENOLocalModels.LocalTextService");

            VerifyLocalModelsNotLoadedIntoCurrentAppDomain();
            var pritenoSettings = PritenoSettings.Instance;
            var response = localModels.Analyze(request.ToJson(), pritenoSettings.LicenceCode, pritenoSettings.SessionId.Value, pritenoSettings.SessionName);
            return JsonConvert.DeserializeObject<TextAnalysisResponse>(response);
        }

        private static AppDomain CreateAppDomain()
        {
            var mainModelsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProWritingAid");
            var extendedModelsPath = Path.Combine(PritenoSettings.Instance.ModelsSolutionPath, @"ProWritingAidModels.Extended\bin\Debug");
            var appDomainSetup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(AppDomainContext).Assembly.CodeBase).LocalPath),
                PrivateBinPath = string.Join(";", mainModelsPath, extendedModelsPath)
            };
            var appDomainContext = AppDomainContext.Create(appDomainSetup);
            appDomainContext.LoadAssemblyWithReferences(LoadMethod.LoadFrom, Path.Combine(mainModelsPath, $"{LocalModelsName}.dll"));
            VerifyLocalModelsNotLoadedIntoCurrentAppDomain();
            return appDomainContext.Domain;
        }

        private static void VerifyLocalModelsNotLoadedIntoCurrentAppDomain()
        {
#if DEBUG
            Debug.Assert(
                AppDomain.CurrentDomain.GetAssemblies()
                    .All(a => a.GetName().Name != LocalModelsName),
                $"{LocalModelsName} assembly should not be loaded into current AppDomain.");
#endif
        }
    }
}
