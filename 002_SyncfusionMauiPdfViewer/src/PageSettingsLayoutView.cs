/*
 * Draws a rounded, shadowed panel whose background colour comes from a theme-driven bindable
 * property, and keeps the highlight of its hosted layout-mode toolbar in step with the viewer. The
 * constructor loads theme resources, copies the current colour into Background and subscribes to
 * PropertyChanged. Later colour changes from OnControlThemeChanged reach Background only through
 * that handler.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Toolbar;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    internal class PageSettingsLayoutView : Border, IThemeElement
    {
        internal PageSettingsLayoutView()
        {
            // Theme resources are initialised before the colour is copied into Background, so the
            // copy can pick up a theme value and not only the default.
            ApplyDynamicStyles();
            this.Background = PageSettingsLayoutViewBackgroundColor;
            var roundRectangle = new RoundRectangle();
            roundRectangle.CornerRadius = 4;
            this.Stroke = Brush.Transparent;
            this.StrokeShape = roundRectangle;
            var shadow = new Microsoft.Maui.Controls.Shadow();
            shadow.Brush = Colors.Black;
            shadow.Offset = new Point(2, 2);
            shadow.Radius = 12;
            shadow.Opacity = 0.3f;
            this.Shadow = shadow;
            this.Padding = new Thickness(0, 8, 0, 8);
            this.PropertyChanged += PageSettingsLayoutView_PropertyChanged;
        }

        /// <summary>
        /// Re-syncs the highlight from the viewer's mode on every IsVisible change, because the tap
        /// handler only tints the new item and never clears the old one. Any mode other than
        /// Continuous is treated as page by page. The background follows the theme's colour.
        /// </summary>
        private void PageSettingsLayoutView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageSettingsLayoutViewBackgroundColor))
                this.Background = PageSettingsLayoutViewBackgroundColor;
            if (e.PropertyName == "IsVisible" && this.Content is SfToolbar toolbar)
            {
                // The viewer is expected three levels above the toolbar; under any other parent
                // chain the handler returns and leaves both highlights as they are.
                var pdfViewer = toolbar.Parent?.Parent?.Parent as SfPdfViewer;
                if (pdfViewer == null) return;

                string activeItemName = pdfViewer.PageLayoutMode == PageLayoutMode.Continuous ? "ContinuousPage" : "PageByPage";
                string inactiveItemName = pdfViewer.PageLayoutMode == PageLayoutMode.Continuous ? "PageByPage" : "ContinuousPage";

                var activeIconView = toolbar.Items?.OfType<SfToolbarItem>().FirstOrDefault(i => i.Name == activeItemName)?.View;
                if (activeIconView != null)
                {
                    activeIconView.BackgroundColor = pdfViewer.MobileToolbarIconIsPressedColor;
                }

                var inactiveIconView = toolbar.Items?.OfType<SfToolbarItem>().FirstOrDefault(i => i.Name == inactiveItemName)?.View;
                if (inactiveIconView != null)
                {
                    inactiveIconView.BackgroundColor = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// Defaults to #F7F2FB until the resource key set in OnControlThemeChanged supplies a
        /// value.
        /// </summary>
        private static readonly BindableProperty PageSettingsLayoutViewBackgroundColorProperty = BindableProperty.Create(nameof(PageSettingsLayoutViewBackgroundColor),
            typeof(Color), typeof(PageSettingsLayoutView), Color.FromArgb("#F7F2FB"));

        internal Color PageSettingsLayoutViewBackgroundColor
        {
            get { return (Color)GetValue(PageSettingsLayoutViewBackgroundColorProperty); }
            set { SetValue(PageSettingsLayoutViewBackgroundColorProperty, value); }
        }

        private void ApplyDynamicStyles()
        {
            this.InitializeThemeResources("SfPdfViewerTheme");
        }

        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // A dynamic resource keeps the property tracking the theme key, and each change
            // reaches Background through the PropertyChanged handler.
            this.SetDynamicResource(PageSettingsLayoutViewBackgroundColorProperty, "SfPdfViewerPageLayoutViewBackgroundColor");
        }

        /// <summary>
        /// Common theme changes do not affect this view.
        /// </summary>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
    }
}
