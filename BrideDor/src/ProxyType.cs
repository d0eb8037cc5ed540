/*
 * Lists the proxy choices; the members have no explicit values, so None is 0 and is the default.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Microsoft.VisualBasic;

namespace BrideDor
{
    public enum ProxyType
    {
        None,
        AutoDetect,
        Manual,
        ManualUrl
    }
}
