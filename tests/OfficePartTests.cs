/*
 * Tests when the ribbon's purchase button shows, and which services Configuration.Configure
 * registers in SimpleIoc's default container. Both tests change process-wide state, User.Current
 * and SimpleIoc.Default. The first test puts User.Current back in finally. The Settings collection
 * keeps xUnit from running these tests in parallel with other classes in that collection.
 */
using BrideDor.PwaService;
using BrideDor.Rephrase;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Core;
using PRITENO.UI;
using TelroRia.SDK.Model;
using Xunit;

namespace BrideDor.Tests
{
    /// <summary>Part 002's rules that need no WPF: ribbon purchase button and service registrations (the task-pane manager loads WPF types).</summary>
    [Collection("Settings")]
    public class OfficePartTests
    {
        /// <summary>
        /// An empty subclass, used only to construct a RibbonBase for the test.
        /// </summary>
        private sealed class Ribbon : BrideDor.Ribbons.RibbonBase
        {
        }

        /// <summary>
        /// A minimal ribbon control: only Id is set, and Context and Tag are always null.
        /// </summary>
        private sealed class Control : IRibbonControl
        {
            public Control(string id) => Id = id;
            public string Id { get; }
            public object Context => null;
            public string Tag => null;
        }

        [Fact]
        public void ThePurchaseButtonShowsOnlyToUsersKnownNotToBePremium()
        {
            using var ribbon = new Ribbon();
            var button = new Control("PurchaseButton");
            var before = User.Current;
            try
            {
                // With no user, premium status is unknown, so the button stays hidden.
                User.Current = null;
                Assert.False(ribbon.PurchaseButton_GetVisible(button));
                User.Current = new AppUserDetails { IsPremium = false };
                Assert.True(ribbon.PurchaseButton_GetVisible(button));
                User.Current = new AppUserDetails { IsPremium = true };
                Assert.False(ribbon.PurchaseButton_GetVisible(button));
            }
            finally
            {
                User.Current = before;
            }
        }

        [Fact]
        public void ConfigurationRegistersTheOfficeServices()
        {
            // Reset clears registrations left by other tests, so the asserts see only what
            // Configure adds.
            SimpleIoc.Default.Reset();
            Configuration.Configure(isOutlook: false);

            Assert.NotNull(SimpleIoc.Default.GetInstance<IMouseListenerFactory>());
            // Assert.Same requires the registration to hand back the existing KeyboardMonitor
            // singleton, not a new instance.
            Assert.Same(KeyboardMonitor.Instance, SimpleIoc.Default.GetInstance<IKeyboardMonitor>());
            Assert.IsType<TextService>(SimpleIoc.Default.GetInstance<ITextService>());
            Assert.True(SimpleIoc.Default.IsRegistered<IDocumentTypeService>());
            Assert.True(SimpleIoc.Default.IsRegistered<ILightDismissManager>());
        }
    }
}
