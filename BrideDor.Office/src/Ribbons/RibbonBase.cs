/*
 * Base for Office ribbons, providing the group icons and the purchase button's visibility and
 * action. Images are loaded from resources in a light or white variant depending on whether the
 * Office theme is dark, and each name/variant pair is cached. OnLoad subscribes to theme and
 * user-detail changes, and Dispose removes them. Subclasses override the two virtual hooks to
 * react to those changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ManagedOffice;
using Microsoft.Office.Core;
using BrideDor.PritenoService;
using PRITENOOfficeMonitor;
using PRITENOUtils.Common.MainRibbonMnu;
using MelmeFen.Utils;

namespace BrideDor.Ribbons
{
    public abstract class RibbonBase : IDisposable
    {
        /// <summary>
        /// Keyed by both name and variant, so switching theme loads the other variant once and
        /// keeps the first one cached.
        /// </summary>
        private readonly Dictionary<(string imageName, bool isWhite), Image> _imageCache = new Dictionary<(string imageName, bool isWhite), Image>();

        protected RibbonBase()
        {
            // Captured once at construction, so the ribbon keeps the same User object for its
            // lifetime.
            this.User = AuthenticationService.Current.User;
        }

        protected User User { get; }

        public virtual void OnLoad(IRibbonUI ribbonUI)
        {
            OfficeContext.ThemeChanged += this.OnOfficeThemeChanged;
            this.User.DetailsChanged += this.OnUserDetailsChanged;
        }

        public virtual void Dispose()
        {
            OfficeContext.ThemeChanged -= this.OnOfficeThemeChanged;
            this.User.DetailsChanged -= this.OnUserDetailsChanged;
        }

        public Image GetGroupImage(IRibbonControl control)
        {
            // Unknown control ids map to null, and then no image is returned.
            var imageName = control.Id switch
            {
                "Core" => "passive",
                "Repeats" => "allrepeats",
                "Structure" => "sentence_structure",
                "Readability" => "preadability",
                "Consistency" => "consistency",
                "Fiction" => "dialog",
                "House" => "house",
                "Plagiarism" => "plagiarism",
                "Others" => "more",
                _ => null,
            };

            if (imageName == null)
            {
                return null;
            }

            return this.LoadImage(imageName + ".png");
        }

        public bool PurchaseButton_GetVisible(IRibbonControl control)
        {
            // Shows the button only when IsPremium is exactly false.
            return this.User.IsPremium == false;
        }

        public void PurchaseButton_OnAction(IRibbonControl control)
        {
            PurchaseHelper.RequestPurchase(ProductMetricsLocation.Download);
        }

        protected Image LoadImage(string imageName)
        {
            // The white variant is chosen only for the Dark theme id. Every other theme uses the
            // normal image.
            var isWhite = OfficeContext.ThemeId == ThemeId.Dark;
            var key = (imageName, isWhite);
            if (!this._imageCache.TryGetValue(key, out var image))
            {
                image = MainRibbonMenuUtil.LoadImageFromResource(imageName, isWhite);
                this._imageCache.Add(key, image);
            }

            return image;
        }

        protected virtual void OnThemeChanged()
        {
        }

        protected virtual void OnUserDetailsChanged()
        {
        }

        private void OnOfficeThemeChanged(object sender, EventArgs e)
        {
            this.OnThemeChanged();
        }

        private void OnUserDetailsChanged(object sender, EventArgs e)
        {
          // User detail changes are passed through TaskRunner's BeginInvoke, so the override runs
          // there asynchronously rather than on the raising thread.
          TaskRunner.Instance.BeginInvoke(new Action(this.OnUserDetailsChanged));
        }
    }
}
