// FieldServiceApi: the app's back-end replacement (stand-in), written from the app's calls (see Program.cs).
// Pdf: the documents the app downloads (invoice, wodocument, estimate/pdf, serviceagreement/print) are small
// valid PDF files written here by hand: Helvetica text lines, 50 to a page, no PDF library.
using System.Text;

namespace FieldServiceApi;

public static class Pdf
{
    const int LinesPerPage = 50;

    public static byte[] Make(string title, IEnumerable<string> lines)
    {
        var pages = lines.Select(l => l ?? "").Chunk(LinesPerPage).ToList();
        if (pages.Count == 0) pages.Add(Array.Empty<string>());

        // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        };
        for (int i = 0; i < pages.Count; i++)
        {
            var text = new StringBuilder();
            text.Append("BT /F1 14 Tf 50 750 Td (").Append(Escape(pages.Count > 1 ? $"{title}  ({i + 1}/{pages.Count})" : title)).Append(") Tj\n");
            text.Append("/F1 10 Tf 0 -24 Td 13 TL\n");
            foreach (var line in pages[i]) text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            text.Append("ET");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
        }

        // Every character written is ASCII, so string lengths are byte offsets.
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    static string Escape(string s)
    {
        var sb = new StringBuilder();
        foreach (var ch in s)
        {
            if (ch == '\\' || ch == '(' || ch == ')') sb.Append('\\').Append(ch);
            else if (ch >= 32 && ch < 127) sb.Append(ch);
            else if (ch == '\t') sb.Append("    ");
            else sb.Append('?');
        }
        return sb.ToString();
    }
}
