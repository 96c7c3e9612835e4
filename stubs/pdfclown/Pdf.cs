// Stand-in for the PDF Clown library: the classes and members that SiteminderService.FindCvv
// calls, handing the reading of the file on to PdfPig.
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig;

namespace org.pdfclown.files
{
    /// <summary>A PDF file, open until disposed.</summary>
    public class File : IDisposable
    {
        private readonly PdfDocument pdf;

        public File(string path)
        {
            pdf = PdfDocument.Open(path);
            Document = new documents.Document(pdf);
        }

        public documents.Document Document { get; }

        public void Dispose()
        {
            pdf.Dispose();
        }
    }
}

namespace org.pdfclown.documents
{
    public class Document
    {
        internal Document(PdfDocument pdf)
        {
            Pages = pdf.GetPages().Select(p => new Page(p)).ToList();
        }

        public IList<Page> Pages { get; }
    }

    public class Page
    {
        internal Page(UglyToad.PdfPig.Content.Page content)
        {
            Content = content;
        }

        internal UglyToad.PdfPig.Content.Page Content { get; }
    }
}

namespace org.pdfclown.documents.contents
{
    /// <summary>A piece of text read from a page.</summary>
    public interface ITextString
    {
        string Text { get; }
    }
}

namespace org.pdfclown.tools
{
    using org.pdfclown.documents;
    using org.pdfclown.documents.contents;

    /// <summary>Reads the text of a page, grouped by area.</summary>
    public class TextExtractor
    {
        /// <summary>The area that covers the whole page.</summary>
        public const string DefaultArea = "";

        private class TextString : ITextString
        {
            public string Text { get; set; }
        }

        /// <summary>The page's text, one string a line, in the page's reading order.</summary>
        public IDictionary<string, IList<ITextString>> Extract(Page page)
        {
            IList<ITextString> lines = page.Content.GetWords()
                .GroupBy(w => Math.Round(w.BoundingBox.Bottom))
                .OrderByDescending(g => g.Key)
                .Select(g => (ITextString)new TextString { Text = string.Join(" ", g.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text)) })
                .ToList();
            return new Dictionary<string, IList<ITextString>> { { DefaultArea, lines } };
        }
    }
}
