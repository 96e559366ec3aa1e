/*
 * Loads a picture, draws a grid of numbered and lettered frames over it in a chosen color, and
 * sends the result to a printer or a PDF as eight tiles. Open_File decodes the chosen file to
 * 960×550 and keeps both a WPF image and a GDI+ bitmap, DrawBit, which the frame-drawing helpers
 * write into. Change_Waku rebuilds DrawBit from the loaded image, draws the frame in the next
 * palette color, and pushes the result back to the Image control. Printing and PDF export both
 * first cut DrawBit into tiles saved as PNG files in the current directory, then read those files
 * back one per page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Interop;
using System.Windows.Controls;
using  DialogForWPF;
using System.Windows.Controls.Primitives;

using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace RalraRel
{
    /// <summary>
    /// PrintPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintPage : Page
    {

        /// <summary>
        /// RGB triple for the frame palette; inside this class it is what Color means, so GDI+
        /// colors are written out as System.Drawing.Color.
        /// </summary>
        public struct Color
        {
            public int R { get; set; }
            public int G { get; set; }
            public int B { get; set; }
            /// <summary>
            /// Write-only way to fill all three channels from an array; an array shorter than three
            /// gives black instead of throwing, and entries past the third are ignored.
            /// </summary>
            public int[] Set
            {
                set
                {
                    if (value.Length >= 3)
                    {
                        R = value[0];
                        G = value[1];
                        B = value[2];
                    }
                    else
                    {
                        R = 0;
                        G = 0;
                        B = 0;
                    }
                    
                }
            }
            
        }

        /// <summary>
        /// Frame palette indexed by waku_count; index 0 is the no-frame state, so its color is
        /// never drawn.
        /// </summary>
        private List<Color> Colors = new List<Color>();
        /// <summary>
        /// Current palette index: 0 after a file opens, advanced by one per Change_Waku click,
        /// wrapping back to 0 after the last entry.
        /// </summary>
        private int waku_count;
        /// <summary>
        /// The click handlers return early until this is set, because DrawBit and OpenImg are null
        /// before a file is opened.
        /// </summary>
        private bool open_file;
        private BitmapImage OpenImg;
        private BitmapImage DrawImg;
        /// <summary>
        /// GDI+ working copy the frame is drawn into; it is rebuilt from OpenImg on every frame
        /// change, so drawing never accumulates across colors.
        /// </summary>
        private Bitmap DrawBit;
        /// <summary>
        /// Relative names of the tile PNGs, ordered by row, then by column; the print handler
        /// consumes it from the front.
        /// </summary>
        private List<string> prints_list = new List<string>();



        /// <summary>
        /// Decode size of the loaded picture; setPrintsList's 2×4 grid of 240×275 tiles covers
        /// exactly this area, and the frame coordinates in Change_Waku lie inside it.
        /// </summary>
        private const int WIDTH = 960;
        private const int HEIGHT = 550;
        /// <summary>
        /// Scales each requested font size before it becomes a pixel size, e.g. 50 becomes (int)(50
        /// × 1.2) = 60 px and 30 becomes 36 px.
        /// </summary>
        private const double fontsize_hosei = 1.2;



        public PrintPage()
        {
            InitializeComponent();
            InitializeColors();

        }

        /// <summary>
        /// Indexes 0 and 1 are both black, but index 0 means no frame. Clicking through therefore
        /// shows black, white, red, green, blue, yellow, purple, brown and grey frames, then the
        /// bare picture again.
        /// </summary>
        private void InitializeColors()
        {
            
            Colors.Add(createColor(0, 0, 0));
            Colors.Add(createColor(0, 0, 0));
            Colors.Add(createColor(255, 255, 255));
            Colors.Add(createColor(204, 0, 0));
            Colors.Add(createColor(0, 204, 0));
            Colors.Add(createColor(0, 0, 204));
            Colors.Add(createColor(255, 255, 0));
            Colors.Add(createColor(128, 0, 128));
            Colors.Add(createColor(139, 69, 19));
            Colors.Add(createColor(169, 169, 169));
        }

        private Color createColor(int r, int g, int b)
        {
            Color c1 = new Color();
            c1.Set = new[] { r, g, b };
            return c1;
        }


        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap allocates.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        private void Open_File(object sender, RoutedEventArgs e)
        {
            FileDialogController c1 = new FileDialogController(FileDialogMode.Open, "画像を選択");
            c1.AddUsualPath(SpecialFolder.DesktopPath, SpecialFolder.PicturesPath);
            c1.AddExtensions(("png", ".png"), ("jpg", ".jpg"));
            // If SelectPath returns false, the current image and frame state stay as they were.
            if (c1.SelectPath())
            {
                var selectedFilePath = c1.SelectedPaths[0];
                
                OpenImg = new BitmapImage();
                OpenImg.BeginInit();

                OpenImg.CacheOption = BitmapCacheOption.Default;
                OpenImg.CreateOptions = BitmapCreateOptions.DelayCreation;
                OpenImg.UriSource = new Uri(selectedFilePath, UriKind.Absolute);
                // Both decode sizes are set, so the picture is scaled to exactly 960×550 whatever
                // its aspect ratio.
                OpenImg.DecodePixelWidth = WIDTH;
                OpenImg.DecodePixelHeight = HEIGHT;
                OpenImg.EndInit();
                // The displayed source is a clone, and DrawBit is a separate conversion, so
                // drawing never touches OpenImg, which stays the clean base for every redraw.
                DrawImg = OpenImg.Clone();
                Open_Image.Source = DrawImg;
                DrawBit = BitmapImageConvertionBitmap(OpenImg);
                
                open_file = true;
                // Reset so the first Change_Waku click moves to palette index 1.
                waku_count = 0;
            }
        }


        private void Change_Waku(object sender, RoutedEventArgs e)
        {
            if (!open_file) return;

            waku_count++;
            // Past the last entry the index wraps to 0, and the redraw below shows the picture
            // with no frame.
            if (waku_count >= Colors.Count) waku_count = 0;

            // The old bitmap is disposed before it is replaced by a fresh copy of the original,
            // which erases the previous frame.
            DrawBit.Dispose();
            DrawBit = BitmapImageConvertionBitmap(OpenImg);
            if (waku_count > 0)
            {
                Color c1 = Colors[waku_count];
                for (int i = 0; i < 3; i++)
                {
                    // The three frame rows start at y = 32, 194 and 356. Each is 130 high, with 32
                    // pixels between rows.
                    int y1 = 162 * i + 32;
                    
                    
                    // Labels the rows 2, 1, 0 from top to bottom, centered in the 82-wide column
                    // left of the first frame.
                    drawMojiColor((2 - i).ToString(), 10, y1 + 10, 92, y1 + 130, "ＭＳ ゴシック", 50, c1.R, c1.G, c1.B);
                    // Uses the same boxes, but the text is rotated half a turn, so 5, 4, 3 appear
                    // upside down near the right edge.
                    drawMirrorMojiColor((5 - i).ToString(), 10, y1 + 10, 92, y1 + 130, "ＭＳ ゴシック", 50, c1.R, c1.G, c1.B);

                    for (int t = 0; t < 7; t++)
                    {
                        // Seven frames per row at x = 92, 206, … 776. Each is 92 wide, so the last
                        // right edge is at 868.
                        int x1 = 114 * t + 92;
                        drawRectangle(y1, x1, 130, 92, 10, c1.R, c1.G, c1.B);
                        // Only under the bottom row: letters are centered in a 62×100 box starting
                        // at y 466 below each frame.
                        if (i == 2) drawAlphabet(t, 466, 100, x1, 62);
                    }
                }
                
                
            }

            drawImageSource();

        }

        /// <summary>
        /// Maps frame columns 1 to 5 to letters A to E; columns 0 and 6 match no case and get no
        /// letter.
        /// </summary>
        private void drawAlphabet(int i, int y, int height, int x, int width)
        {
            Color c1 = Colors[waku_count];
            switch (i)
            {
                case 1:
                    drawMojiColor("A", x, y, x + width, y + height, "ＭＳ ゴシック", 30, c1.R, c1.G, c1.B); break;
                case 2:
                    drawMojiColor("B", x, y, x + width, y + height, "ＭＳ ゴシック", 30, c1.R, c1.G, c1.B); break;
                case 3:
                    drawMojiColor("C", x, y, x + width, y + height, "ＭＳ ゴシック", 30, c1.R, c1.G, c1.B); break;
                case 4:
                    drawMojiColor("D", x, y, x + width, y + height, "ＭＳ ゴシック", 30, c1.R, c1.G, c1.B); break;
                case 5:
                    drawMojiColor("E", x, y, x + width, y + height, "ＭＳ ゴシック", 30, c1.R, c1.G, c1.B); break;
                    
            }
        }

        private void drawRectangle(int y, int x, int height ,int width,  int line_width, int r, int g, int b)
        {
            int hosei = line_width / 2;
            drawHolizontalLine(y, x - hosei, x + width + hosei, line_width, r, g, b);
            drawHolizontalLine(y + height, x - hosei, x + width + hosei, line_width, r, g, b);
            drawVerticalLine(x, y, y + height, line_width, r, g, b);
            drawVerticalLine(x + width, y, y + height, line_width, r, g, b);
        }


        protected void drawHolizontalLine(int y, int x1, int x2, int line_width,  int r, int g, int b)
        {
            // The line is centered on y with an exclusive end; width 10 at y 32 fills rows 27 to
            // 36.
            int start_y = y - (line_width / 2);
            int end_y = start_y + line_width;
            fillRGB(x1, start_y, x2, end_y, r, g, b);
        }


        protected void drawVerticalLine(int x, int y1, int y2, int line_width, int r, int g, int b)
        {
            int start_x = x - (line_width / 2);
            int end_x = start_x + line_width;
            fillRGB(start_x, y1, end_x, y2, r, g, b);
        }

        /// <summary>
        /// Centers the text both ways in the box from (x1, y1) to (x2, y2), using a pixel-unit
        /// font. Each call opens its own Graphics on DrawBit, so DrawBit must already exist.
        /// </summary>
        public void drawMojiColor(string str, int x1, int y1, int x2, int y2, string font_name, int font_size, int r, int g, int b)
        {
            using Graphics g2 = Graphics.FromImage(DrawBit);
            using Font font = new Font(font_name, (int)(font_size * fontsize_hosei), GraphicsUnit.Pixel);
            using SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(r, g, b));
            using StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            RectangleF rect = new Rectangle(x1, y1, (x2 - x1), (y2 - y1));
            g2.DrawString(str, font, brush, rect, stringFormat);
        }

        public void drawMirrorMojiColor(string str, int x1, int y1, int x2, int y2, string font_name, int font_size, int r, int g, int b)
        {
            using Graphics g2 = Graphics.FromImage(DrawBit);
            using Font font = new Font(font_name, (int)(font_size * fontsize_hosei), GraphicsUnit.Pixel);
            using SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(r, g, b));
            using StringFormat stringFormat = new StringFormat();
            // Text is right-aligned in the rotated box, which appears left-aligned on screen after
            // the half turn.
            stringFormat.Alignment = StringAlignment.Far;
            stringFormat.LineAlignment = StringAlignment.Center;
            RectangleF rect = new Rectangle(x1, y1, (x2 - x1), (y2 - y1));

            // A point (x, y) in the layout box lands at (Width + 12 − x, Height − 38 − y). With a
            // 960×550 image, box x 10..92 maps to screen x 962..880, and row 0's box y 42..162
            // maps to 470..350.
            g2.TranslateTransform(DrawBit.Width + 12, DrawBit.Height - 38);
            g2.RotateTransform(180);
            g2.DrawString(str, font, brush, rect, stringFormat);
        }

        /// <summary>
        /// Writes pixels without bounds checks, so [x1, x2) × [y1, y2) must lie inside DrawBit. The
        /// frames from Change_Waku stay within x 87..873 and y 27..491.
        /// </summary>
        protected unsafe void fillRGB(int x1, int y1, int x2, int y2, int r, int g, int b)
        {
            BitmapData bitmapData =
            DrawBit.LockBits(new Rectangle(0, 0,
                DrawBit.Width, DrawBit.Height),
                ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            //LockBitsでロックし
            //LockBitsの戻り値の型はBitmapData

            for (int i = y1; i < y2; i++)
            {
                for (int j = x1; j < x2; j++)
                {
                    // Each row is Stride bytes and each pixel 4 bytes. Format32bppArgb stores
                    // blue, green, red, alpha in memory, hence the write order; alpha is forced to
                    // 255.
                    byte* p = (byte*)bitmapData.Scan0 + i * bitmapData.Stride + j * 4;
                    *p++ = (byte)b;
                    *p++ = (byte)g;
                    *p++ = (byte)r;
                    *p++ = 255;
                }
            }
            // Unlocking writes the changes back into DrawBit.
            DrawBit.UnlockBits(bitmapData);
            //UnlockBitsでアンロード
        }

        private void drawImageSource()
        {
            // GetHbitmap makes a GDI copy, and CreateBitmapSourceFromHBitmap copies that into WPF.
            // The handle can then be deleted right away, and DrawBit stays free for later drawing.
            IntPtr handle = DrawBit.GetHbitmap();
            ImageSource source = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(handle);
            Open_Image.Source = source;
        }

        private Bitmap BitmapImageConvertionBitmap(BitmapImage bitmapImage)
        {
            Bitmap bitmap;

            using (var outStream = new MemoryStream())
            {
                // Round-trips through an in-memory BMP to get a GDI+ Bitmap with the WPF image's
                // pixels.
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(outStream);
                // Wrapping the decoded bitmap in a new Bitmap copies the pixels, so the result no
                // longer depends on the stream that closes below, and the decoded one is disposed.
                using var decoded = new Bitmap(outStream);
                bitmap = new Bitmap(decoded);
            }
            return bitmap;
        }

        /// <summary>
        /// Cuts DrawBit into 2 rows × 4 columns of 240×275 tiles and saves eight files named
        /// tmp_sheet_{column}_{row}.png. Tiles in the first three columns get an extra 30-pixel
        /// strip on the right, and top-row tiles get a 40-pixel strip below.
        /// </summary>
        private void setPrintsList()
        {
            prints_list.Clear();
            int height = 275;
            int width = 240;
            
            
            for (int i = 0; i < 2; i++)
            {
                // Tile origins are x 0, 240, 480, 720 and y 0, 275, so each Clone rectangle lies
                // inside the 960×550 bitmap.
                int y = height * i;
                for (int t = 0; t < 4; t++)
                {
                    int x = width * t;
                    Rectangle rect = new Rectangle(x, y, width, height);
                    Bitmap bmp = DrawBit.Clone(rect, DrawBit.PixelFormat);
                    Bitmap yohaku;

                    if (i == 0)
                    {
                        if (t < 3)
                        {
                            // Builds a 270×315 canvas: grey outlines are drawn for the canvas and
                            // its strips, then the tile is copied into the top-left 240×275.
                            yohaku = new Bitmap(width + 30, height + 40);
                            drawYohaku(yohaku, 0, 0, width + 30, height + 40);
                            drawYohaku(yohaku, 0, height, width, height + 40);
                            drawYohaku(yohaku, width, 0, width + 30, height);
                            yohakuAddImage(bmp, yohaku);
                        }
                        else
                        {
                            // The rightmost top tile gets only the 40-pixel bottom strip.
                            yohaku = new Bitmap(width, height + 40);
                            drawYohaku(yohaku, 0, 0, width, height + 40);
                            yohakuAddImage(bmp, yohaku);
                        }
                    }
                    else
                    {
                        if (t < 3)
                        {
                            yohaku = new Bitmap(width + 30, height);
                            drawYohaku(yohaku, width, 0, 30, height);
                            yohakuAddImage(bmp, yohaku);
                        }
                        else yohaku = bmp;
                    }
                    // The name is relative, so the file lands in the current directory, where
                    // pd_PrintPage and CreatePDF look for it.
                    string tmp = "tmp_sheet_" + t.ToString() + "_" + i.ToString() + ".png";
                    yohaku.Save(tmp);
                    prints_list.Add(tmp);
                    bmp.Dispose();
                    yohaku.Dispose();

                }
            }
        }

        /// <summary>
        /// Draws a 5-pixel grey outline of the rectangle, centered on its edges.
        /// </summary>
        private void drawYohaku(Bitmap bmp, int x, int y, int width, int height)
        {
            using SolidBrush brush = new SolidBrush(System.Drawing.Color.FromArgb(150, 150, 150));
            using Graphics g = Graphics.FromImage(bmp);
            
            using System.Drawing.Pen p = new System.Drawing.Pen(brush, 5);
            g.DrawRectangle(p, x, y, width, height);
    
        }

        /// <summary>
        /// Copies image pixel by pixel into yohaku's top-left corner, with both locked as 32-bit
        /// ARGB. yohaku must be at least as large as image in both directions.
        /// </summary>
        private unsafe void yohakuAddImage(Bitmap image, Bitmap yohaku)
        {
            BitmapData bitmap_d =
            image.LockBits(new Rectangle(0, 0,
                image.Width, image.Height),
                ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            BitmapData yohaku_d =
            yohaku.LockBits(new Rectangle(0, 0,
                yohaku.Width, yohaku.Height),
                ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);


            for (int i = 0; i < image.Height; i++)
            {
                for (int j = 0; j < image.Width; j++)
                {
                    byte* bmp_pointer = (byte*)bitmap_d.Scan0 + i * bitmap_d.Stride + j * 4;
                    byte* yohaku_pointer = (byte*)yohaku_d.Scan0 + i * yohaku_d.Stride + j * 4;
                    *yohaku_pointer++ = *bmp_pointer++;
                    *yohaku_pointer++ = *bmp_pointer++;
                    *yohaku_pointer++ = *bmp_pointer++;
                    *yohaku_pointer++ = *bmp_pointer++;
                }
            }
            image.UnlockBits(bitmap_d);
            yohaku.UnlockBits(yohaku_d);

        }


        /// <summary>
        /// Rebuilds the same eight names setPrintsList uses, whatever remains in prints_list.
        /// File.Delete does not throw for a file that is absent.
        /// </summary>
        private void deletePrintsList()
        {
            for(int i = 0; i < 2; i++)
            {
                for(int t = 0; t < 4; t++)
                {
                    File.Delete("tmp_sheet_" + t.ToString() + "_" + i.ToString() + ".png");
                    
                }
            }

            prints_list.Clear();
        }

        private void Click_PDF(object sender, RoutedEventArgs e)
        {
            if (!open_file) return;

            FileDialogController c1 = new FileDialogController(FileDialogMode.Save, "PDFを保存");
            c1.AddUsualPath(SpecialFolder.DesktopPath, SpecialFolder.DocmentsPath, SpecialFolder.PicturesPath);
            c1.AddExtensions(("pdf", ".pdf"));

            if (c1.SelectPath())
            {
                // Order matters: CreatePDF reads the tile files setPrintsList writes, and they are
                // removed only after the PDF is saved.
                setPrintsList();
                CreatePDF(c1.SelectedPaths[0]);
                deletePrintsList();

                var dialog = new MessageDialog(ButtonType.Void, MainWindow.color2, MainWindow.color1, 255)
                {
                    OwnerWindow = Application.Current.MainWindow,
                    WindowTitle = "通知",
                    ContentText = "保存されました",
                    Relative = true,
                };

                dialog.ShowDialog();

            }
        }



        private void Click_Print(object sender, RoutedEventArgs e)
        {
            if (!open_file) return;

            PrintCards();
            
        }

        private void PrintCards()
        {
            // The checkbox decides color printing; an unset (null) state counts as no color.
            var pd = new PrintDocument() { DefaultPageSettings = { Color = Checked_Color.IsChecked.GetValueOrDefault(false) } };
            setPrintsList();
            // Print raises PrintPage once per page until pd_PrintPage reports that prints_list,
            // filled just above, is empty.
            pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            pd.Print();
        }

        /// <summary>
        /// Converts tile pixels to millimeters at 240 px per 162 mm, truncating. E.g. 270 px gives
        /// 162 + 30·162/240 = 162 + 20 = 182 mm.
        /// </summary>
        private int getWidth(int width)
        {
            if (width == 240) return 162;
            
            int newWidth = (width - 240) * 162 / 240;
            return 162 + newWidth;
        }

        

        /// <summary>
        /// Same for height at 275 px per 189 mm. E.g. 315 px gives 189 + 40·189/275 = 189 + 27 =
        /// 216 mm.
        /// </summary>
        private int getHeight(int height )
        {
            if (height == 275) return 189;
            
            int newHeight = (height - 275) * 189 / 275;
            return 189 + newHeight;
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Millimeter units let the getWidth and getHeight results serve directly as draw
            // sizes, with a 10 mm offset from the graphics origin.
            e.Graphics.PageUnit = GraphicsUnit.Millimeter;

            string cur = Directory.GetCurrentDirectory();
            // Takes the first remaining entry and removes it after drawing, so pages follow
            // prints_list order.
            string filename = cur + "\\" + (prints_list[0]);


            // イメージを指定サイズで印刷
            using System.Drawing.Image img = System.Drawing.Image.FromFile(filename);

            int width= getWidth(img.Width);
            int height = getHeight( img.Height);

            e.Graphics.DrawImage(img, 10, 10, width, height);

            prints_list.RemoveAt(0);

            e.HasMorePages = prints_list.Count > 0;
        }

        /// <summary>
        /// Adds one A4 page per tile, with each image 10 mm from the top-left corner. Images are
        /// scaled with the same millimeter mapping as printing, converted to points.
        /// </summary>
        private void CreatePDF(string file_path)
        {

            using (var doc = new PdfDocument())
            {
                int marginY = 10;
                int marginX = 10;
                string cur = Directory.GetCurrentDirectory();
                
                //PdfPageを生成する
                
                for (int i = 0; i < prints_list.Count; i++)
                {
                    PdfPage page = doc.AddPage();
                    page.Size = PdfSharpCore.PageSize.A4;
                    string filename = cur + "\\" + (prints_list[i]);
                    using (XGraphics xgs = XGraphics.FromPdfPage(page))
                    {
                        //サイズや場所は自由にとれるんだ、すげーな
                        using (XImage xim = XImage.FromFile(filename))
                        {
                            XUnit width = MmsToPoints(getWidth(xim.PixelWidth));
                            XUnit height = MmsToPoints(getHeight(xim.PixelHeight));
                            XUnit add_y = MmsToPoints(marginY);
                            XUnit add_x =MmsToPoints(marginX);
                            xgs.DrawImage(xim,add_x,add_y, width, height);

                            if (i == prints_list.Count - 1) break;
                        }
                    }
                }
                //Save the document...
                doc.Save(file_path);

            }

        }

        /// <summary>
        /// PdfSharpCore positions and sizes are XUnit values, so millimeter figures pass through
        /// here.
        /// </summary>
        private XUnit MmsToPoints(int millimeters)
        {
            return XUnit.FromMillimeter(millimeters);
        }




    }
}
