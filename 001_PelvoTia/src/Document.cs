/*
 * Wraps one file whose XML root carries localized name-, text- and bitmap- entries, and exposes
 * those entries for display. Loading runs either synchronously in the public constructors or
 * asynchronously through Create. For slow resources, Create first parses only the root's name
 * attributes and raises a change notification, then parses the whole file and notifies again.
 * Every parse goes through LoadFromStreamAsync, which replaces the shared xDoc, name and text
 * fields. The image fields are filled lazily by LoadImage when an image property is first read,
 * XmlToHtml turns the description text into HTML line by line, and SaveDescriptionToStream merges
 * the description parts into another XML stream.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Linq;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using System.ComponentModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Globalization;

namespace PelvoTia
{
    /// <summary>
    /// Raises PropertyChanged with a null name after each parse pass, so bindings re-read every
    /// property; the loaded XML may be missing while a partial parse is shown or after a parse
    /// failure.
    /// </summary>
    public class Document : INotifyPropertyChanged
    {
        /// <summary>
        /// Base64 pixel rows of the chosen bitmap element; non-null only after LoadImage has
        /// checked that the data covers width, picture height and offset.
        /// </summary>
        string imageData;
        int imagePictureHeight, imagePictureOffset, imageWidth;
        string name = string.Empty;
        /// <summary>
        /// Null after a partial parse, after a failed parse, and before any load; most getters
        /// return empty or default values in that case.
        /// </summary>
        XDocument xDoc;
        string text = string.Empty;
        MobileLabFile file;
        bool loadingDone = false;
        /// <summary>
        /// Set only by StartRead, so it stays null for documents built by the public constructors.
        /// </summary>
        Task readTask;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads synchronously: it blocks on the read stream and on the full parse before
        /// returning.
        /// </summary>
        public Document(MobileLabFile file)
        {
            this.file = file;

            Stream fileStream = file.GetReadStream().Result;
            LoadFromStream(fileStream);
            fileStream.Dispose();
        }

        private Document()
        {
        }

        /// <summary>
        /// Needs a file, so it cannot be used on a document built from a bare stream.
        /// </summary>
        public void ForceRead()
        {
            file.ForceRead();
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Task ReadTask
        {
            get
            {
                return readTask;
            }
        }

        /// <summary>
        /// The private constructor leaves everything empty and only stores the file, so the
        /// returned document starts unloaded and fills in as the read task progresses.
        /// </summary>
        public static Document Create(MobileLabFile file, Action onFinish)
        {
            return new Document() { file = file }.StartRead(onFinish);
        }

        Document StartRead(Action onFinish)
        {
            // Guards against starting a second read task on the same document.
            if (file != null && readTask == null)
            {
                readTask = LoadFromFileAsync(file, onFinish);
            }
            return this;
        }

        async Task LoadFromFileAsync(MobileLabFile file, Action onFinish)
        {
            Stream fileStream;

            // The first pass only collects the name attributes, so a list can show the name before
            // the full file arrives; that pass leaves the parsed XML null.
            if(file.IsSlowRessource)
            {
                // load part only to show name faster
                using (fileStream = await file.GetReadStream(1024))
                {
                    // parse XML partially
                    await LoadFromStreamAsync(fileStream, true);
                    // Notifies after the partial pass so the early name becomes visible while the
                    // full stream is still loading.
                    FinishReadingStream();
                }
            }

            // load complete stream
            using (fileStream = await file.GetReadStream())
            {
                // parse XML completely
                await LoadFromStreamAsync(fileStream, false);
            }

            // Order matters: bindings are refreshed before onFinish runs, and LoadingDone turns
            // true last, after the callback has returned.
            FinishReadingStream();
            if (onFinish != null)
                onFinish();
            LoadingDone = true;
        }
        private void FinishReadingStream()
        {
            OnPropertyChanged(null);
        }

        public Document(Stream stream)
        {
            LoadFromStream(stream);
        }

        public bool LoadingDone
        {
            get { return loadingDone; }
            set
            {
                // Raises a notification only on a real change, so setting the same value twice is
                // silent.
                if (value != loadingDone)
                {
                    loadingDone = value;
                    OnPropertyChanged("LoadingDone");
                }
            }
        }

        public bool HasGUID
        {
            get
            {
                return xDoc != null && xDoc.Root.Attribute("guid") != null;
            }
        }

        public string CassyTypeName
        {
            get
            {
                if (xDoc != null)
                {
                    // Requires a "cassy" attribute once XML is loaded, because the explicit int
                    // conversion of a missing XAttribute throws ArgumentNullException.
                    return CASSYTypeName.TypeToString((CASSYTypes)(int)xDoc.Root.Attribute("cassy"));
                }
                return string.Empty;
            }
        }

        public string BoxAName
        {
            get
            {
                if (xDoc != null)
                {
                    XAttribute boxA = xDoc.Root.Attribute("a");
                    if (boxA != null)
                    {
                        return CASSYIO.GetSensorBoxName((int)boxA);
                    }
                    // A root without an "a" attribute is reported as sensor box 0 rather than as
                    // an empty name.
                    return CASSYIO.GetSensorBoxName(0);
                }
                return string.Empty;
            }
        }

        public string BoxBName
        {
            get
            {
                if (xDoc != null)
                {
                    XAttribute boxB = xDoc.Root.Attribute("b");
                    if (boxB != null)
                    {
                        return CASSYIO.GetSensorBoxName((int)boxB);
                    }
                    return CASSYIO.GetSensorBoxName(0);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// A document built from a stream has no file, so this and DirectoryName return empty
        /// strings.
        /// </summary>
        public string FileName
        {
            get
            {
                if (file == null)
                    return string.Empty;
                return file.FileName;
            }
        }

        public MobileLabFile File
        {
            get
            {
                return file;
            }
        }

        public string DirectoryName
        {
            get
            {
                if (file == null)
                    return string.Empty;
                return file.DirectoryName;
            }
        }

        public bool HasDescription
        {
            get
            {
                // The image part counts only after LoadImage has accepted the bitmap data, so
                // before any image property is read this depends on the text alone.
                return text != string.Empty || imageData != null;
            }
        }

        /// <summary>
        /// Unlike ValueCount, this tolerates a missing "valuecount" attribute and treats it as no
        /// values.
        /// </summary>
        public bool HasValues
        {
            get
            {
                if (xDoc != null)
                {
                    XAttribute valueCount = xDoc.Root.Attribute("valuecount");
                    return valueCount != null && (int)valueCount > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// The first text line is the title, the embedded image is placed directly after it, and
        /// the remaining lines follow as the body.
        /// </summary>
        public string HtmlText
        {
            get
            {
                string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                var stringsTitle = XmlToHtml(lines, 0, 1).ToList();
                stringsTitle.Add(ImageAsHtml);
                // XmlToHtml edits the shared lines array in place, so this second call sees the
                // title line as the first call rewrote it.
                stringsTitle.AddRange(XmlToHtml(lines, 1, lines.Length));
                return ToHtmlFrame(stringsTitle.ToArray());
            }
        }
        public string HtmlTextBody
        {
            get
            {
                string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                return ToHtmlFrame(XmlToHtml(lines, 1, lines.Length));
            }
        }
        public string HtmlTextHeader
        {
            get
            {
                string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                return ToHtmlFrame(XmlToHtml(lines, 0, 1));
            }
        }

        /// <summary>
        /// The picture is rendered as a 24-bit BMP and inlined as a base64 data URI at a fixed
        /// display width of 320.
        /// </summary>
        public string ImageAsHtml
        {
            get
            {
                LoadImage();
                if (imageData == null)
                    return string.Empty;
                return "<img width=\"320\" src=\"data:image/bmp;base64," + System.Convert.ToBase64String(
                       BitmapConverter.GetBitmapFromBase64String(imageData, imageWidth, imagePictureHeight, imagePictureOffset))
                        + "\"/>";
            }
        }

        /// <summary>
        /// Pictures taller than the "maxListImageHeight" resource report 0, so a list row reserves
        /// no space for an image that ImageAsSource will not supply.
        /// </summary>
        public int ImageHeight
        {
            get
            {
                if (imagePictureHeight > (int)Application.Current.Resources["maxListImageHeight"])
                    return 0;
                return imagePictureHeight;
            }
        }

        /// <summary>
        /// Example with a resource value of 100: a 40-row picture leaves 60, while a 150-row
        /// picture reports height 0 and leaves 100.
        /// </summary>
        public int RemainingImageHeight
        {
            get
            {
                return
                    (int)Application.Current.Resources["maxListImageHeight"] -
                    ImageHeight;
            }
        }

        public ImageSource ImageTitleAsSource
        {
            get
            {
                LoadImage();
                if (imageData == null)
                {
                    return null;
                }
                else
                {
                    // Passing height plus offset with offset 0 renders every stored row from the
                    // top, including the offset rows that ImageAsSource skips.
                    return BitmapConverter.GetImageSourceFromBase64String(imageData, imageWidth, imagePictureHeight + imagePictureOffset, 0);
                }
            }
        }

        public ImageSource ImageAsSource
        {
            get
            {
                LoadImage();
                // Uses the same height limit as ImageHeight, so a list shows either both the image
                // and its reserved height or neither.
                if (imageData == null || imagePictureHeight > (int)Application.Current.Resources["maxListImageHeight"])
                {
                    return null;
                }
                else
                {
                    // With offset o and height h, the converter reads rows o to o+h-1 of the
                    // stored data, skipping the first o rows.
                    return BitmapConverter.GetImageSourceFromBase64String(imageData, imageWidth, imagePictureHeight, imagePictureOffset);
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Requires the "valuecount" attribute whenever XML is loaded; a missing one makes the int
        /// conversion throw.
        /// </summary>
        public int ValueCount
        {
            get
            {
                if (xDoc != null)
                {
                    return (int)xDoc.Root.Attribute("valuecount");
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns false without touching storage when no file is attached.
        /// </summary>
        public async Task<bool> Delete()
        {
            return file != null && await file.Delete();
        }

        /// <summary>
        /// Serializes the currently parsed XML to a rewound memory stream; it needs a completed
        /// full parse, because xDoc is null otherwise.
        /// </summary>
        public Stream GetReadStream()
        {
            MemoryStream stream = new MemoryStream();
            xDoc.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Only lines with at least one tab become a table row; for example "A\tB" gives
        /// "&lt;tr&gt;&lt;td&gt;A&lt;/td&gt;&lt;td&gt;B&lt;/td&gt;&lt;/tr&gt;", and a line without
        /// a tab is returned unchanged.
        /// </summary>
        static string InsertTD(string line)
        {
            string[] tabs = line.Split('\t');
            if (tabs.Length > 1)
            {
                line = "<tr>";
                foreach (var tab in tabs)
                {
                    line = line + "<td>" + tab + "</td>";
                }
                line = line + "</tr>";
            }
            return line;
        }

        /// <summary>
        /// Appends a closing tag only when the opening token appears and its closing tag does not;
        /// for example "&lt;h2&gt;Intro" becomes "&lt;h2&gt;Intro&lt;/h2&gt;".
        /// </summary>
        static string MakeComplete(string line, string token)
        {
            if (line.Contains("<" + token) && !line.Contains("</" + token + ">"))
                line = line + "</" + token + ">";
            return line;

        }
        /// <summary>
        /// Joins the lines with no separator and wraps them in a page with a fixed stylesheet for
        /// headings, paragraphs, lists and tables.
        /// </summary>
        static string ToHtmlFrame(string[] lines)
        {
            System.Text.StringBuilder htmlSource = new System.Text.StringBuilder();
            foreach (string line in lines)
                htmlSource.Append(line);
            return
"<html><head><style type=\"text/css\">" +
"body   { font-family: arial; font-size: 12pt; margin: 5px 5px 0px 5px;}" +
"h1     { font-size: 120%; font-weight: bold; margin-top: 0.1em; margin-bottom: 0.7 em;}" +
"h1.red { color: #ff0000;}" +
"h2     { font-size: 110%; font-weight: bold; margin-top: 1em; margin-bottom: 0 em;}" +
"h2.red { color: #ff0000;}" +
"h3     { font-size: 100%; font-weight: bold; margin-top: 1em; margin-bottom: 0 em;}" +
"h3.red { color: #ff0000;}" +
"h4     { font-size: 100%; margin-top: 1em; margin-bottom: 0 em;}" +
"h4.red { color: #ff0000;}" +
"h5     { font-size: 100%; margin-top: 0.7em; margin-bottom: 0 em;}" +
"h5.red { color: #ff0000;}" +
"h6     { font-size: 100%; margin-top: 0.5em; margin-bottom: 0 em;}" +
"h6.red { color: #ff0000;}" +
"p      { font-size: 100%; margin-top: 0.5em; margin-bottom: 0 em;}" +
"p.red  { color: #ff0000;}" +
"ul     { vertical-align: top; padding-left: 0px; margin: 0.5em 0px 0px 20px;}" +
"li.red { color: #ff0000;}" +
"table  { font-size: 100%; margin-top: 0.5em; border-collapse: collapse; border-spacing: 0px;}" +
"tr     { vertical-align: top;}" +
"td     { padding-right: 10px;}" +
"</style></head><body>" + htmlSource + "</body></html>";
        }

        /// <summary>
        /// Works on lines[startIndex..endIndex) and returns a copy of that range, but it rewrites
        /// the caller's array in place and may append closing tags to the line just before the
        /// current one.
        /// </summary>
        static string[] XmlToHtml(string[] lines, int startIndex, int endIndex)
        {
            bool inTable = false;
            bool inList = false;

            // Clamps the end, so callers can pass lines.Length or a larger bound without
            // overrunning.
            endIndex = Math.Min(endIndex, lines.Length);
            for (int i = startIndex; i < endIndex; i++)
            {
                // no starting h1
                if (i == 0 && !lines[i].StartsWith("<h"))
                    lines[i] = "<h1>" + lines[i];

                // no starting h
                if (i > 0 && string.IsNullOrEmpty(lines[i - 1]) && !lines[i].StartsWith("<h"))
                    lines[i] = "<h2>" + lines[i];

                // The heading prefixes above run before this check, so a blank first line still
                // becomes "<h1></h1>", and the second of two blank lines becomes "<h2></h2>".
                if (!string.IsNullOrEmpty(lines[i]))
                {
                    lines[i] = InsertTD(lines[i]);

                    // table: not containing line yet
                    if (inTable && !lines[i].Contains("<tr"))
                    {
                        // A table ends at the first non-blank line without a row; the closing tag
                        // goes onto the previous line, which may be a blank one.
                        lines[i - 1] = lines[i - 1] + "</table>";
                        inTable = false;
                    }

                    // table: check table begin / end
                    if (lines[i].Contains("<table"))
                    {
                        inTable = true;
                    }
                    if (lines[i].Contains("</table>"))
                    {
                        inTable = false;
                    }

                    // table: should start at this line
                    if (!inTable && lines[i].Contains("<tr"))
                    {
                        // For example, a tabbed line after plain text becomes "<table><tr>…</tr>",
                        // and following tabbed lines join the same table.
                        lines[i] = "<table>" + lines[i];
                        inTable = true;
                    }

                    // list: replace bullet symbol with LI token
                    if (lines[i].StartsWith("● "))
                    {
                        // A leading "● " bullet becomes a list item; the item's closing tag is
                        // added by MakeComplete below.
                        lines[i] = "<li>" + lines[i].Substring(2);
                    }

                    // list: not containing line yet
                    if (inList && !lines[i].Contains("<li"))
                    {
                        lines[i - 1] = lines[i - 1] + "</ul>";
                        inList = false;
                    }

                    // list: check list begin / end
                    if (lines[i].Contains("<ul"))
                    {
                        inList = true;
                    }
                    if (lines[i].Contains("</ul>"))
                    {
                        inList = false;
                    }

                    // list: should start at this line
                    if (!inList && lines[i].Contains("<li"))
                    {
                        lines[i] = "<ul>" + lines[i];
                        inList = true;
                    }

                    // no starting p
                    if (!lines[i].StartsWith("<"))
                    {
                        // Any remaining line that starts without a tag becomes a paragraph; for
                        // example "Hello" becomes "<p>Hello</p>".
                        lines[i] = "<p>" + lines[i];
                    }

                    lines[i] = MakeComplete(lines[i], "h1");
                    lines[i] = MakeComplete(lines[i], "h2");
                    lines[i] = MakeComplete(lines[i], "h3");
                    lines[i] = MakeComplete(lines[i], "h4");
                    lines[i] = MakeComplete(lines[i], "h5");
                    lines[i] = MakeComplete(lines[i], "h6");
                    lines[i] = MakeComplete(lines[i], "p");
                    lines[i] = MakeComplete(lines[i], "li");
                }
            }
            // The copy is what the caller concatenates, so edits made to lines outside the range
            // do not reach the output.
            string[] linesSub = new string[endIndex - startIndex];
            for (int i = 0; i < endIndex - startIndex; i++)
            {
                linesSub[i] = lines[startIndex + i];
            }
            return linesSub;
        }

        /// <summary>
        /// The stream must be readable, writable and seekable: it is parsed first, then truncated
        /// and rewritten with the merged XML.
        /// </summary>
        public void SaveDescriptionToStream(Stream stream)
        {
            XDocument loadedDoc = XDocument.Load(stream);
            // Bitmap elements are copied only when the source root has a "bitmaps" attribute.
            XAttribute bitmaps = xDoc.Root.Attribute("bitmaps");
            if (bitmaps != null)
            {
                loadedDoc.Root.SetAttributeValue("bitmaps", bitmaps.Value);
                IEnumerable<XElement> bitmapElements = xDoc.Root.Elements().Where(x => x.Name.LocalName.StartsWith("bitmap-"));
                foreach (var bitmapElement in bitmapElements)
                {
                    // LINQ to XML clones content that already has a parent, so the source document
                    // keeps its own elements; elements already in the loaded document are kept,
                    // and the copies are added after them.
                    loadedDoc.Root.Add(bitmapElement);
                }
            }
            IEnumerable<XElement> textElements = xDoc.Root.Elements().Where(x => x.Name.LocalName.StartsWith("text-"));
            foreach (var textElement in textElements)
            {
                loadedDoc.Root.Add(textElement);
            }
            // The loaded root must not already carry any of these name- attributes, since adding a
            // duplicate attribute throws InvalidOperationException.
            IEnumerable<XAttribute> nameAttributes = xDoc.Root.Attributes().Where(x => x.Name.LocalName.StartsWith("name-"));
            foreach (var nameAttribute in nameAttributes)
            {
                loadedDoc.Root.Add(nameAttribute);
            }
            // Rewinds and truncates before saving, so a shorter result leaves no trailing bytes
            // from the old content.
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
            loadedDoc.Save(stream);
        }

        /// <summary>
        /// In partial mode, only the name- attributes of the "mobilelab" start element are
        /// collected and xDoc ends up null. In full mode, the whole tree is loaded and text and
        /// name are re-read from it.
        /// </summary>
        private async Task LoadFromStreamAsync(Stream stream, bool partial = false)
        {
            if (stream == null)
                return;
            try
            {
                // choose complete or first node only depending on 'partial'
                IEnumerable<XAttribute> nameAttributes = null;
                // Parsing runs on the thread pool. ConfigureAwait(false) means the rest of this
                // method may continue off the calling context, which also lets LoadFromStream
                // block on it without needing that context to resume.
                XDocument newDoc = await Task.Run(() =>
                {
                    if(!partial)
                    {
                        try
                        {
                            return XDocument.Load(stream);
                        }
                        catch(System.Xml.XmlException )
                        {
                            // A malformed full file yields no tree and no name attributes, which
                            // leads to the invalid-name marker below.
                            return null;
                        }
                    }
                    else
                    {

                        try
                        {
                            System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream);
                            // Stops after the first "mobilelab" start element, so a truncated
                            // stream only needs to contain the root's start tag.
                            while (xmlReader.Read() && nameAttributes == null)
                            {
                                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.IsStartElement("mobilelab"))
                                {
                                    nameAttributes = new List<XAttribute>();
                                    while (xmlReader.MoveToNextAttribute())
                                    {
                                        if (xmlReader.Name.StartsWith("name-"))
                                        {
                                            var attr = new XAttribute(xmlReader.Name, xmlReader.ReadContentAsString());
                                            ((IList<XAttribute>)nameAttributes).Add(attr);
                                        }
                                    }
                                }
                            }


                        }
                        catch(System.Xml.XmlException)
                        {

                        }
                    }
                    // Both branches of the partial path return null here; their result reaches the
                    // code below through the captured name attribute list.
                    return null;
                }).ConfigureAwait(continueOnCapturedContext: false);
                xDoc = newDoc;
                if (xDoc != null)
                {
                    // Clears the cached image so that LoadImage reads the bitmap again from the
                    // newly parsed tree.
                    imageData = null;
                    text = string.Empty;
                    name = string.Empty;
                    IEnumerable<XElement> textElements = xDoc.Root.Elements().Where(x => x.Name.LocalName.StartsWith("text-"));
                    // Checking for at least one element first keeps GetLocalElement, which returns
                    // null on an empty sequence, from being dereferenced.
                    if (textElements.Count() > 0)
                    {
                        text = GetLocalElement(textElements).Value;
                    }
                    nameAttributes = xDoc.Root.Attributes().Where(x => x.Name.LocalName.StartsWith("name-"));
                }
                if (nameAttributes != null)
                {
                    if (nameAttributes.Count() > 0)
                    {
                        name = GetLocalElement(nameAttributes).Value;
                    }
                }
                else
                {
                    // Shown when neither pass produced name attributes, which happens on parse
                    // failure or when no "mobilelab" element was found.
                    name = "!!!Invalid!!!";
                    return;
                }
            }
            catch (System.Xml.XmlException)
            {
                xDoc = null;
            }
        }

        /// <summary>
        /// Picks an entry by the language suffix at the end of its local name: the first culture,
        /// then "xx", then the remaining cultures in order, then the first entry. For example, with
        /// cultures de and en and entries name-en and name-xx, it picks name-xx.
        /// </summary>
        static T GetLocalElement<T>(IEnumerable<T> textElements)
            where T : XObject
        {
            Func<XObject, string> name;
            if (typeof(T) == typeof(XAttribute))
                name = (XObject x) => { return ((XAttribute)x).Name.LocalName; };
            else if (typeof(T) == typeof(XElement))
                name = (XObject x) => { return ((XElement)x).Name.LocalName; };
            else
                throw new ArgumentException("T must be either XAttribute or XElement");

            // find local language (or fixed loc. xx)
            CultureInfo[] culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            // Relies on the ILocalize service being registered and returning at least one culture,
            // because index 0 is read unconditionally.
            T textElement = textElements.FirstOrDefault(x => name(x).EndsWith(culture[0].TwoLetterISOLanguageName));
            if (textElement == null)
            {
                textElement = textElements.FirstOrDefault(x => name(x).EndsWith("xx"));
                if (textElement == null)
                {
                    for (int i = 1; i < culture.Length && textElement == null; i++)
                    {
                        textElement = textElements.FirstOrDefault(x => name(x).EndsWith(culture[i].TwoLetterISOLanguageName));
                    }
                    if (textElement == null)
                        textElement = textElements.FirstOrDefault();
                }
            }
            return textElement;
        }

        private void LoadFromStream(Stream stream)
        {
            // Blocks the caller until the whole parse has finished.
            LoadFromStreamAsync(stream).Wait();
        }

        /// <summary>
        /// Mirrors the length check in GetBitmapFromBase64String, so accepted data never makes that
        /// call throw for being too short.
        /// </summary>
        private static bool ImageDataFits(string data, int width, int height, int offset)
        {
            if (data == null || width <= 0 || height <= 0 || offset < 0)
                return false;
            // Each row holds 2 bytes per pixel, encoded as base64 in groups of 4 characters per 3
            // bytes; for example, width 320 gives 640 bytes, which is 214 groups or 856 characters
            // per row.
            long rowOffset = (2L * width + 2) / 3 * 4;
            return rowOffset * ((long)height + offset) <= data.Length;
        }

        private void LoadImage()
        {
            // Runs the lookup only until the data is accepted; rejected data leaves imageData
            // null, so the lookup repeats on every image access.
            if (imageData == null && xDoc != null) // (re)load image when first image is required
            {
                IEnumerable<XElement> bitmapElements = xDoc.Root.Elements().Where(x => x.Name.LocalName.StartsWith("bitmap-"));
                if (bitmapElements.Count() > 0)
                {
                    XElement imageElement = GetLocalElement(bitmapElements);
                    // The width attribute is mandatory, because a missing one makes the int
                    // conversion throw.
                    imageWidth = (int)imageElement.Attribute("width");
                    XAttribute defaultValue = new XAttribute("x", 0);
                    // A missing offset or height falls back to 0 through a placeholder attribute,
                    // and a height of 0 is then rejected below.
                    imagePictureOffset = (int)(imageElement.Attribute("pictureoffset") ?? defaultValue);
                    imagePictureHeight = (int)(imageElement.Attribute("pictureheight") ?? defaultValue);
                    // The dimension fields are stored even when the data is rejected, but the
                    // image getters return nothing while imageData stays null.
                    if (imagePictureHeight > 0 && ImageDataFits(imageElement.Value, imageWidth, imagePictureHeight, imagePictureOffset))
                    {
                        imageData = imageElement.Value;
                    }
                }
            }
        }
    }
}
