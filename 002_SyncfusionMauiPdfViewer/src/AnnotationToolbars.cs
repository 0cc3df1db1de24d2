namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>How the pages follow one another.</summary>
    public enum PageLayoutMode
    {
        Continuous,
        Single,
    }

    /// <summary>The annotation that a touch on the pages draws; None selects text.</summary>
    public enum AnnotationMode
    {
        None,
        Highlight,
        Underline,
        StrikeOut,
        Squiggly,
    }

    /// <summary>
    /// The edit toolbar of a text markup annotation, made on the first use of its tool.
    /// </summary>
    internal abstract class TextMarkupEditToolbarView : Toolbar
    {
        protected TextMarkupEditToolbarView(string name)
        {
            this.Name = name;
        }
    }

    internal class HighlightAnnotationToolbarView : TextMarkupEditToolbarView
    {
        internal HighlightAnnotationToolbarView(SfPdfViewer pdfViewer) : base("HighlightEditToolbar")
        {
        }
    }

    internal class UnderlineAnnotationToolbarView : TextMarkupEditToolbarView
    {
        internal UnderlineAnnotationToolbarView(SfPdfViewer pdfViewer) : base("UnderlineEditToolbar")
        {
        }
    }

    internal class StrikeOutAnnotationToolbarView : TextMarkupEditToolbarView
    {
        internal StrikeOutAnnotationToolbarView(SfPdfViewer pdfViewer) : base("StrikeOutEditToolbar")
        {
        }
    }

    internal class SquigglyAnnotationToolbarView : TextMarkupEditToolbarView
    {
        internal SquigglyAnnotationToolbarView(SfPdfViewer pdfViewer) : base("SquigglyEditToolbar")
        {
        }
    }
}
