/*
 * Builds the viewer's phone toolbar layer and holds a reference to the loaded document stream. The
 * constructor stacks four views in one Grid that is also the viewer's Content: the top bar, the
 * more-options menu, the page layout card and the markup overlay, with later children drawn above
 * earlier ones. The 56 top margin on the menu and the card puts them just under the 56-high top
 * bar. A tap on the top bar toggles the menu, and a tap on a menu entry goes through
 * MoreOptions_Tapped to show the card or the markup toolbar.
 */
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The PDF viewer control. Drawing the pages is a renderer's work and is not done here: the
    /// viewer keeps the loaded document's stream. With ShowToolbars on it builds its phone toolbars
    /// in ToolbarGridView: a top bar whose more button opens the more-options menu, the menu's
    /// two entries (the page layout card and the text markup toolbar), the card and the markup
    /// overlay.
    /// </summary>
    public class SfPdfViewer : ContentView
    {
        private readonly SfToolbar topToolbar;
        /// <summary>
        /// Starts true to match the grid, which is visible when created.
        /// </summary>
        private bool showToolbars = true;

        public SfPdfViewer()
        {
            this.ToolbarGridView = new Grid();
            this.Content = this.ToolbarGridView;

            // The background is read once, here, from the property's initial value; setting
            // MobileToolbarBackgroundColor later does not recolour this bar.
            this.topToolbar = new SfToolbar { HeightRequest = 56, VerticalOptions = LayoutOptions.Start, Background = this.MobileToolbarBackgroundColor };
            this.topToolbar.Items.Add(new SfToolbarItem { Name = "MoreOption", View = new ToolbarButtonIcon("\u22ee", null, null), Alignment = ToolbarItemAlignment.End });
            // Any item tap on this bar flips the menu, and the bar holds only the more button. The
            // menu field is assigned further down in this constructor, before any tap can arrive.
            this.topToolbar.Tapped += (sender, e) => this.MoreOptionToolbarLayoutViewMobile!.IsVisible = !this.MoreOptionToolbarLayoutViewMobile.IsVisible;
            this.ToolbarGridView.Add(this.topToolbar);

            var moreOptions = new SfToolbar { Orientation = ToolbarOrientation.Vertical, WidthRequest = 200 };
            moreOptions.Items.Add(new SfToolbarItem { Name = "PageLayout", View = new ToolbarButtonIcon(ToolbarMaterialFontName.ContinuousPage, "Page layout", true) });
            moreOptions.Items.Add(new SfToolbarItem { Name = "TextMarkup", View = new ToolbarButtonIcon(ToolbarMaterialFontName.Highlight, "Text markup", true) });
            moreOptions.Tapped += this.MoreOptions_Tapped;
            // The menu starts hidden and aligns to the top-right corner, below the top bar, until
            // the more button shows it.
            this.MoreOptionToolbarLayoutViewMobile = new Border { Content = moreOptions, IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 56, 0, 0) };
            this.ToolbarGridView.Add(this.MoreOptionToolbarLayoutViewMobile);

            var pageLayoutModeToolbar = new PageLayoutModeToolbar(this);
            this.PageSettingsLayoutViewMobile = new PageSettingsLayoutView { IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 56, 0, 0) };
            this.ToolbarGridView.Add(this.PageSettingsLayoutViewMobile);
            // The card shows the page layout toolbar's ScrollableToolbar, which the Toolbar base
            // constructor creates.
            this.PageSettingsLayoutViewMobile.Content = pageLayoutModeToolbar.ScrollableToolbar;
            this.Toolbars.Add(pageLayoutModeToolbar);

            this.TextMarkupToolbarViewMobile = new TextMarkupToolbarView(this);
            // The overlay starts hidden and docks at the bottom edge at the top bar's height. It
            // is revealed through ChangeVisibility(true) from the menu's TextMarkup entry.
            this.TextMarkupToolbarViewMobile.OverlayToolbar!.IsVisible = false;
            this.TextMarkupToolbarViewMobile.OverlayToolbar.HeightRequest = 56;
            this.TextMarkupToolbarViewMobile.OverlayToolbar.VerticalOptions = LayoutOptions.End;
            this.ToolbarGridView.Add(this.TextMarkupToolbarViewMobile.OverlayToolbar);
            // Both built toolbars go into Toolbars so that they can be found by their names.
            this.Toolbars.Add(this.TextMarkupToolbarViewMobile);
        }

        public PageLayoutMode PageLayoutMode { get; set; } = PageLayoutMode.Continuous;

        public AnnotationMode AnnotationMode { get; set; } = AnnotationMode.None;

        public bool EnableTextSelection { get; set; } = true;

        /// <summary>
        /// Off, none of the viewer's toolbars shows.
        /// </summary>
        public bool ShowToolbars
        {
            get => this.showToolbars;
            set
            {
                this.showToolbars = value;
                // The grid is the viewer's whole Content, so turning this off hides everything
                // this control shows.
                this.ToolbarGridView.IsVisible = value;
            }
        }

        public bool IsOutlineViewVisible { get; set; }

        /// <summary>
        /// The viewer's toolbars, found by their names.
        /// </summary>
        public List<Toolbar> Toolbars { get; } = new();

        /// <summary>
        /// The stream of the loaded document; null when none is loaded.
        /// </summary>
        public Stream? DocumentStream { get; private set; }

        public Color PageLayoutModeSelectionColor { get; set; } = Color.FromArgb("#1F1C1B1F");

        public Color MobileToolbarIconIsPressedColor { get; set; } = Color.FromArgb("#1F1C1B1F");

        public Color MobileToolbarBackgroundColor { get; set; } = Color.FromArgb("#F7F2FB");

        internal Grid ToolbarGridView { get; }

        internal View? MoreOptionToolbarLayoutViewMobile { get; set; }

        internal PageSettingsLayoutView? PageSettingsLayoutViewMobile { get; set; }

        internal View? ZoomModeViewMobile { get; set; }

        internal TextMarkupToolbarView? TextMarkupToolbarViewMobile { get; set; }

        internal HighlightAnnotationToolbarView? HighlightEditToolbarViewMobile { get; set; }

        internal UnderlineAnnotationToolbarView? UnderlineEditToolbarViewMobile { get; set; }

        internal StrikeOutAnnotationToolbarView? StrikeOutEditToolbarViewMobile { get; set; }

        internal SquigglyAnnotationToolbarView? SquigglyEditToolbarViewMobile { get; set; }

        public void LoadDocument(Stream documentStream)
        {
            // Only the reference is stored: the stream is not read, copied or positioned here.
            this.DocumentStream = documentStream;
        }

        public void UnloadDocument()
        {
            // Drops the reference without disposing the stream, so closing it stays with whoever
            // passed it in.
            this.DocumentStream = null;
        }

        /// <summary>
        /// Losing its handler tears the viewer down, and its markup toolbar with it.
        /// </summary>
        protected override void OnHandlerChanging(HandlerChangingEventArgs args)
        {
            base.OnHandlerChanging(args);
            // A null new handler means the control is being detached from its platform view, so
            // the markup toolbar is torn down then.
            if (args.NewHandler == null)
            {
                this.TextMarkupToolbarViewMobile?.DisposeItem();
            }
        }

        private void MoreOptions_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // The entries are told apart by the Names given in the constructor. A tap on any other
            // name does nothing, and the menu's own visibility is left as it is.
            if (e.NewToolbarItem?.Name == "PageLayout")
            {
                this.PageSettingsLayoutViewMobile!.IsVisible = true;
            }
            else if (e.NewToolbarItem?.Name == "TextMarkup")
            {
                this.TextMarkupToolbarViewMobile?.ChangeVisibility(true);
            }
        }
    }
}
