using GalaSoft.MvvmLight.Ioc;
using MelmeFen.Utils;
using MelmeFen.Utils.Extensions;

namespace MelmeFen
{
    /// <summary>
    /// Registers the library's services; called once at start, after <see cref="PritenoConfig"/> is set.
    /// </summary>
    public static class Configuration
    {
        public static void Configure()
        {
            if (!SimpleIoc.Default.IsRegistered<ITextUtils>())
                SimpleIoc.Default.Register<ITextUtils, WordTextUtils>();
            if (!SimpleIoc.Default.IsRegistered<ICorrectionContextExtractor>())
                SimpleIoc.Default.Register<ICorrectionContextExtractor, CorrectionContextExtractor>();
        }
    }
}
