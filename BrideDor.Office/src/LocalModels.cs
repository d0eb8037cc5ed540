/*
 * Provides text analysis, document types and goals from a local model assembly instead of the
 * remote service. The static constructor reads the assembly path from the PWALocalModelsPath
 * environment variable; when it is set, the constructor creates the single Current instance, and
 * otherwise Current stays null. The instance loads that assembly and its references into a
 * separate AppDomain. The service object inside it is created lazily on first use and called
 * through dynamic. Requests and results cross the domain boundary as JSON strings, which Json.NET
 * turns into SDK models.
 */
using TelroRia.SDK.Model;
using BrideDor;
using BrideDor.Goals;
using PRITENOOfficeMonitor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using AppDomainToolkit;
using static System.Environment;
using System.Reflection;
using BrideDor.PwaService;
using System.Runtime.Versioning;

namespace BrideDor
{
    public class LocalModels : ITextService, IDocumentTypeService
    {
        static readonly ILog _Log = LogManager.GetLogger(typeof(LocalModels));

        /// <summary>
        /// Null when the variable is unset or loading failed.
        /// </summary>
        public static LocalModels Current { get; }

        readonly string _assemblyPath;
        readonly string _assemblyName;
        readonly AppDomain _appDomain;
        /// <summary>
        /// Lazy delays creating the remote service until the first call and, with its default
        /// thread-safe mode, creates it once; an exception thrown by the factory is cached and
        /// rethrown on later reads.
        /// </summary>
        readonly Lazy<dynamic> _analysisService;

        static LocalModels()
        {
            try
            {
                var path = GetEnvironmentVariable("PWALocalModelsPath");
                if (!string.IsNullOrEmpty(path))
                {
                    _Log.Info($"PWALocalModelsPath = {path}");
                    // ReflectionOnlyLoadFrom reads the metadata only, which is enough to get the
                    // simple name without running the assembly's code here.
                    var name = Assembly.ReflectionOnlyLoadFrom(path).GetName().Name;
                    Current = new LocalModels(path, name);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and leaves Current null.
                GlobalExceptionHandler.LogError(ex);
            }
        }

        LocalModels(string assemblyPath, string assemblyName)
        {
            _assemblyPath = assemblyPath;
            _assemblyName = assemblyName;
            _appDomain = CreateAppDomain();
            _analysisService = new Lazy<dynamic>(CreateLocalAnalysisService);
        }

        public Task<TextAnalysisResponse> AnalyzeAsync(TextAnalysisRequest request)
        {
            // The cross-domain call is synchronous, so it is pushed onto the thread pool to keep
            // the caller free.
            return Task.Run(() => Analyze(request));
        }

        TextAnalysisResponse Analyze(TextAnalysisRequest request)
        {
            var settings = PwaSettings.Instance;

            // The request goes over as JSON together with the licence code and session values from
            // settings; the returned value is a JSON string.
            dynamic /* string */ responseJson = _analysisService.Value.Analyze(
                request.ToJson(),
                settings.LicenceCode,
                settings.SessionId.Value,
                settings.SessionName);

            return JsonConvert.DeserializeObject<TextAnalysisResponse>(responseJson);
        }

        AppDomain CreateAppDomain()
        {
            //
            // Create a new AppDomain that loads the given assembly
            // and its managed references, and can unload the whole
            // thing when we are finished.
            //
            var domain = AppDomainContext.Create(new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(_assemblyPath),
            });
            // ApplicationBase is the assembly's own directory, so its dependencies resolve from
            // there.
            domain.LoadAssemblyWithReferences(LoadMethod.LoadInto, _assemblyPath);

            VerifyLocalModelsNotLoadedIntoCurrentAppDomain();

            return domain.Domain;
        }

        object CreateLocalAnalysisService()
        {
            // The type name is built from the assembly name; for an assembly named Models it is
            // Models.LocalAnalysisService, and the result is a proxy to the object in the other
            // domain.
            var assembly = _appDomain.CreateInstanceAndUnwrap(
                _assemblyName,
                _assemblyName + ".LocalAnalysisService");

            VerifyLocalModelsNotLoadedIntoCurrentAppDomain();

            return assembly;
        }

        void VerifyLocalModelsNotLoadedIntoCurrentAppDomain()
        {

        }

        public event EventHandler DocumentTypesRefreshed;
        public event EventHandler GoalsRefreshed;

        public Task<List<DocumentTypeModel>> GetDocumentTypesAsync()
        {
            // Runs synchronously on the calling thread; the returned task is already completed.
            dynamic documentTypesJson = _analysisService.Value.GetDocumentTypes();

            return Task.FromResult(
                JsonConvert.DeserializeObject<List<DocumentTypeModel>>((string)documentTypesJson));
        }

        public Task<List<DocumentTypeGoal>> GetGoalsAsync(long documentTypeId)
        {
            dynamic goalsJson = _analysisService.Value.GetGoalsForDocumentType(documentTypeId);
            // SDK goal models are converted to DocumentTypeGoal one by one, keeping their order.
            return Task.FromResult(JsonConvert.DeserializeObject<List<DocumentTypeGoalModel>>((string)goalsJson)
                .Select(g => DocumentTypeGoal.FromSDKModel(g))
                .ToList());
        }
    }
}
