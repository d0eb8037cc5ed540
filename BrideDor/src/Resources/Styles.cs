/*
 * Supplies style resource keys as static properties, each a ComponentResourceKey built once from
 * the Styles type and the property's name through a caller-name factory.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.Resources
{
  public static class Styles
  {
    private static ComponentResourceKey CreateResourceKey(
      [CallerMemberName] string resourceId = null)
    {
      return new ComponentResourceKey(typeof(Styles), resourceId);
    }

    public static ComponentResourceKey EmptyButton { get; } = CreateResourceKey();

    public static ComponentResourceKey HelpButton { get; } = CreateResourceKey();
  }
}
