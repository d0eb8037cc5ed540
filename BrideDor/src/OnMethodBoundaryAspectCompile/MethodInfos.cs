/*
 * Resolves four specific methods by reflection into static read-only fields, each one found by its
 * name, its visibility and its exact parameter types.
 */
using System;
using System.Reflection;

namespace OnMethodBoundaryAspectCompile {

  // ########## Caches for MethodBase to avoid calling Type.GetMethod at runtime ##########

  public static class MethodInfos {
    /// <summary>
    /// Matches only the non-public instance method taking an object and FileSystemEventArgs; if no
    /// method has that signature, GetMethod returns null and the field stays null.
    /// </summary>
    public static readonly MethodBase _methodInfo_01C667DEED499A6DDF1E6698971990A490F2C4947998554C5C78841985A4FD14 = (MethodBase)typeof(BrideDor.SettingsBase).GetMethod("OnFileChanged", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Object), typeof(System.IO.FileSystemEventArgs) }, null);
    public static readonly MethodBase _methodInfo_DBD97B450A5BFFBEADDD9C8ACCDEFC1A3A716E78EA4755396DB31AA040A1F712 = (MethodBase)typeof(BrideDor.SmartTemplate.SmartTemplatePopupViewModel).GetMethod("Copy", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
    /// <summary>
    /// A public lookup with an empty type array finds only the parameterless overload.
    /// </summary>
    public static readonly MethodBase _methodInfo_7E4B23A0C488E4B27711BFD1346279DD306D9EB8BBF898DD2D53F1668638253F = (MethodBase)typeof(BrideDor.InlineAssistant.InlineAssistantManagerBase).GetMethod("Dispose", new Type[] {  });
    public static readonly MethodBase _methodInfo_6CBF8BAC50DEFF88D2471E2F9D79DAE2C9C886A80D8E3AAEC29CB1193F993F7B = (MethodBase)typeof(BrideDor.Help.HelpService).GetMethod("Stop", new Type[] {  });
  }

}
