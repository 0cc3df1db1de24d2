/*
 * Draws toolbar entries as single glyphs of one icon font, with an optional text label beside the
 * glyph, and sets the screen-reader semantics of a view. The text-showing constructor first builds
 * the plain icon through the other constructor and then, when asked, wraps that same icon label in
 * a row with the text.
 */
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The glyphs of the toolbar icon font. The font file is not shipped here, so these private-use
    /// characters stand for its icons.
    /// </summary>
    internal static class ToolbarMaterialFontName
    {
        /// <summary>
        /// Every glyph constant above renders only in this font family, which the icon label at 354
        /// uses.
        /// </summary>
        internal const string FontFamily = "MauiMaterialAssets";
        internal const string BackIcon = "\ue700";
        internal const string ContinuousPage = "\ue701";
        internal const string SinglePage = "\ue702";
        internal const string Highlight = "\ue703";
        internal const string Underline = "\ue704";
        internal const string StrikeThrough = "\ue705";
        internal const string Squiggly = "\ue706";
    }

    /// <summary>
    /// A toolbar entry drawn as a font icon, with its text beside it when asked.
    /// </summary>
    internal class ToolbarButtonIcon : Border
    {
        /// <summary>
        /// The call chains with no colour, so the icon gets the default colour. The accessibility
        /// text becomes the semantic description, with an empty hint.
        /// </summary>
        internal ToolbarButtonIcon(string icon, string accessibilityText, bool showText)
            : this(icon, null, null)
        {
            this.SetAccessibility(accessibilityText, string.Empty);
            if (showText)
            {
                // IconLabel is moved out of Content into the row, so the icon keeps its style and
                // sits before the text.
                this.Content = new HorizontalStackLayout { Children = { this.IconLabel, new Label { Text = accessibilityText, VerticalOptions = LayoutOptions.Center } } };
            }
        }

        internal ToolbarButtonIcon(string icon, Color? iconColor, string? text)
        {
            // With no stroke and a transparent fill, only the glyph, or the glyph and its text, is
            // visible.
            this.StrokeThickness = 0;
            this.BackgroundColor = Colors.Transparent;
            this.IconLabel = new Label
            {
                Text = icon,
                FontFamily = ToolbarMaterialFontName.FontFamily,
                FontSize = 24,
                TextColor = iconColor ?? Color.FromArgb("#49454F"),
                VerticalOptions = LayoutOptions.Center,
            };
            this.Content = this.IconLabel;
        }

        /// <summary>
        /// Kept as a property so the text constructor can place the same label into its row.
        /// </summary>
        internal Label IconLabel { get; }
    }

    internal static class AccessibilityExtensions
    {
        /// <summary>
        /// headingLevel defaults to None, so a plain call marks the view as no heading.
        /// </summary>
        internal static void SetAccessibility(this View view, string description, string hint, SemanticHeadingLevel headingLevel = SemanticHeadingLevel.None)
        {
            SemanticProperties.SetDescription(view, description);
            SemanticProperties.SetHint(view, hint);
            SemanticProperties.SetHeadingLevel(view, headingLevel);
        }
    }
}
