/*
 * Supplies WPF resource keys for icons as static properties, each built once during type
 * initialization by a shared factory that puts the owning type and the property's own name into a
 * ComponentResourceKey. Code or markup can refer to these properties instead of typing id strings,
 * and a lookup succeeds only when a resource was registered under a key with the same type and id.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrideDor.Resources
{
  public static class Icons
  {
    /// <summary>
    /// The compiler fills resourceId with the name of the calling member, so a property initializer
    /// passes its own property name without spelling it out; a caller that passes its own string
    /// overrides this.
    /// </summary>
    private static ComponentResourceKey CreateResourceKey(
    [CallerMemberName] string resourceId = null)
    {
      // ComponentResourceKey compares equal by type and id, so a fresh instance per call still
      // matches any other key built from Icons with the same id.
      return new ComponentResourceKey(typeof(Icons), resourceId);
    }

    /// <summary>
    /// For example, this initializer yields the key (Icons, "Alert"); renaming the property to
    /// Warning would change the id to "Warning" and stop matching resources registered under
    /// "Alert".
    /// </summary>
    public static ComponentResourceKey Alert { get; } = CreateResourceKey();
    public static ComponentResourceKey ArrowCornerDownRight { get; } = CreateResourceKey();
    public static ComponentResourceKey ArrowRight { get; } = CreateResourceKey();

    public static ComponentResourceKey Award { get; } = CreateResourceKey();
    public static ComponentResourceKey ChevronDown { get; } = CreateResourceKey();
    public static ComponentResourceKey ChevronUp { get; } = CreateResourceKey();
    public static ComponentResourceKey ChevronRight { get; } = CreateResourceKey();
    public static ComponentResourceKey ChevronLeft { get; } = CreateResourceKey();
    public static ComponentResourceKey Close { get; } = CreateResourceKey();
    public static ComponentResourceKey Done { get; } = CreateResourceKey();
    public static ComponentResourceKey EyeOff { get; } = CreateResourceKey();
    public static ComponentResourceKey EyeOn { get; } = CreateResourceKey();

    public static ComponentResourceKey Filter { get; } = CreateResourceKey();

    public static ComponentResourceKey DisableRule { get; } = CreateResourceKey();
    public static ComponentResourceKey Plus { get; } = CreateResourceKey();
    public static ComponentResourceKey Save { get; } = CreateResourceKey();
    public static ComponentResourceKey Settings { get; } = CreateResourceKey();
    public static ComponentResourceKey Recent { get; } = CreateResourceKey();
    public static ComponentResourceKey Flag { get; } = CreateResourceKey();

    public static ComponentResourceKey Book { get; } = CreateResourceKey();
    public static ComponentResourceKey Email { get; } = CreateResourceKey();
    public static ComponentResourceKey Tool { get; } = CreateResourceKey();
    public static ComponentResourceKey Globe { get; } = CreateResourceKey();
    public static ComponentResourceKey Casual { get; } = CreateResourceKey();
    public static ComponentResourceKey Script { get; } = CreateResourceKey();
    public static ComponentResourceKey Feather { get; } = CreateResourceKey();
    public static ComponentResourceKey Fiction { get; } = CreateResourceKey();
    public static ComponentResourceKey NonFiction { get; } = CreateResourceKey();
    public static ComponentResourceKey Print { get; } = CreateResourceKey();
    public static ComponentResourceKey PrivateLock { get; } = CreateResourceKey();

    public static ComponentResourceKey Drag { get; } = CreateResourceKey();
    public static ComponentResourceKey ThumbUp { get; } = CreateResourceKey();
    public static ComponentResourceKey ThumbDown { get; } = CreateResourceKey();
    public static ComponentResourceKey CheckMark { get; } = CreateResourceKey();
    public static ComponentResourceKey Info { get; } = CreateResourceKey();
    public static ComponentResourceKey Rocket { get; } = CreateResourceKey();

    /// <summary>
    /// The id is the exact property name, so variants such as ChevronRightSmall are keys separate
    /// from ChevronRight, not sizes of one resource.
    /// </summary>
    public static ComponentResourceKey ChevronRightSmall { get; } = CreateResourceKey();
    public static ComponentResourceKey ChevronLeftSmall { get; } = CreateResourceKey();
    public static ComponentResourceKey Summary { get; } = CreateResourceKey();
    public static ComponentResourceKey CloseSmall { get; } = CreateResourceKey();
    public static ComponentResourceKey ArrowSmall { get; } = CreateResourceKey();
    public static ComponentResourceKey RefreshSmall { get; } = CreateResourceKey();
    public static ComponentResourceKey SuggestionArrow { get; } = CreateResourceKey();
  }
}
