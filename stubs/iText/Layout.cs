// Stand-in for iText 7's iText.Layout assembly, which no registry here serves. It holds only the
// members that ExportService calls and builds the matching iTextSharp.LGPLv2.Core elements.
using iText.Kernel.Pdf;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfElement = iTextSharp.text.Element;

namespace iText.Layout
{
    /// <summary>Lays out elements one after another on the pages of a PdfDocument.</summary>
    public class Document : IDisposable
    {
        private readonly PdfDocument _pdf;

        public Document(PdfDocument pdf)
        {
            _pdf = pdf;
        }

        public Document Add(BlockElement element)
        {
            _pdf.Document.Add(element.ToPdfElement());
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            _pdf.Document.NewPage();
            return this;
        }

        public void Dispose()
        {
            _pdf.Close();
        }
    }
}

namespace iText.Layout.Properties
{
    /// <summary>
    /// Only CENTER exists in this stub; iText 7's TextAlignment also has LEFT, RIGHT, JUSTIFIED and
    /// JUSTIFIED_ALL.
    /// </summary>
    public enum TextAlignment
    {
        CENTER
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border
    {
        protected Border(float width)
        {
            Width = width;
        }

        public float Width { get; }
    }

    public class SolidBorder : Border
    {
        public SolidBorder(float width) : base(width)
        {
        }
    }
}

namespace iText.Layout.Element
{
    /// <summary>An element that the document lays out as a block of its own.</summary>
    public abstract class BlockElement
    {
        internal abstract iTextSharp.text.IElement ToPdfElement();
    }

    /// <summary>Starts a new page.</summary>
    public class AreaBreak
    {
    }

    /// <summary>
    /// The role a heading plays for screen readers. iTextSharp 4 writes no tagged PDF, so the role
    /// is kept here and not written.
    /// </summary>
    public class AccessibilityProperties
    {
        public string? Role { get; private set; }

        public AccessibilityProperties SetRole(string role)
        {
            Role = role;
            return this;
        }
    }

    public class Paragraph : BlockElement
    {
        private readonly string _text;
        private readonly AccessibilityProperties _accessibilityProperties = new();
        private float _fontSize = 12;
        private TextAlignment? _textAlignment;
        private float _marginTop;

        public Paragraph(string text)
        {
            _text = text;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            _fontSize = fontSize;
            return this;
        }

        public Paragraph SetTextAlignment(TextAlignment textAlignment)
        {
            _textAlignment = textAlignment;
            return this;
        }

        public Paragraph SetMarginTop(float margin)
        {
            _marginTop = margin;
            return this;
        }

        public AccessibilityProperties GetAccessibilityProperties()
        {
            return _accessibilityProperties;
        }

        internal override iTextSharp.text.IElement ToPdfElement()
        {
            var font = iTextSharp.text.FontFactory.GetFont(iTextSharp.text.FontFactory.HELVETICA, _fontSize);
            return new iTextSharp.text.Paragraph(_text, font)
            {
                Alignment = _textAlignment == TextAlignment.CENTER ? PdfElement.ALIGN_CENTER : PdfElement.ALIGN_LEFT,
                SpacingBefore = _marginTop
            };
        }
    }

    public class Cell
    {
        private readonly List<BlockElement> _content = new();
        private Border? _borderBottom;

        public Cell Add(BlockElement element)
        {
            _content.Add(element);
            return this;
        }

        public Cell SetBorderBottom(Border border)
        {
            _borderBottom = border;
            return this;
        }

        internal iTextSharp.text.pdf.PdfPCell ToPdfCell()
        {
            var cell = new iTextSharp.text.pdf.PdfPCell();
            foreach (var element in _content)
            {
                cell.AddElement(element.ToPdfElement());
            }
            if (_borderBottom != null)
            {
                cell.BorderWidthBottom = _borderBottom.Width;
            }
            return cell;
        }
    }

    /// <summary>A table of a fixed number of columns, filled row by row.</summary>
    public class Table : BlockElement
    {
        private readonly int _numColumns;
        private readonly List<Cell> _cells = new();
        private bool _fullWidth;
        private float _marginBottom;

        public Table(int numColumns)
        {
            _numColumns = numColumns;
        }

        public Table UseAllAvailableWidth()
        {
            _fullWidth = true;
            return this;
        }

        public Table SetMarginBottom(float margin)
        {
            _marginBottom = margin;
            return this;
        }

        public Table AddCell(Cell cell)
        {
            _cells.Add(cell);
            return this;
        }

        internal override iTextSharp.text.IElement ToPdfElement()
        {
            var table = new iTextSharp.text.pdf.PdfPTable(_numColumns)
            {
                SpacingAfter = _marginBottom
            };
            // Without UseAllAvailableWidth the table keeps iTextSharp's default width of 80
            // percent of the page, unlike iText 7, which sizes such a table to its content.
            if (_fullWidth)
            {
                table.WidthPercentage = 100;
            }
            foreach (var cell in _cells)
            {
                table.AddCell(cell.ToPdfCell());
            }
            table.CompleteRow();
            return table;
        }
    }
}
