/*
 * Lets the user draw a signature in an ink canvas. On OK it crops the strokes to their bounding
 * box plus a margin and renders them on a white background into a PNG in the temp folder. It then
 * closes as a dialog with SignatureFilePath pointing at that file. Cancel and any save failure
 * leave the path null, so callers should read it only after a true dialog result.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CustomChromeLibrary;

namespace Telbevex.Desktop.MainInterface;


public partial class DrawSignatureWindow : CustomChromeWindow
{
  public DrawSignatureWindow()
  {
    this.InitializeComponent();
    // Strokes default to blue ink 2 units wide, smoothed into curves.
    this.inkCanvas.DefaultDrawingAttributes.Color = Colors.Blue;
    this.inkCanvas.DefaultDrawingAttributes.Width = 2.0;
    this.inkCanvas.DefaultDrawingAttributes.Height = 2.0;
    this.inkCanvas.DefaultDrawingAttributes.FitToCurve = true;
    this.btnCancel.Click += new RoutedEventHandler(this.BtnCancel_Click);
    this.btnOk.Click += new RoutedEventHandler(this.BtnOk_Click);
    this.btnClear.Click += new RoutedEventHandler(this.BtnClear_Click);
  }

  public string SignatureFilePath { get; private set; }

  private void BtnOk_Click(object sender, RoutedEventArgs e)
  {
    // An empty canvas is rejected with a notification and the window stays open.
    if (this.inkCanvas.Strokes.Count == 0)
    {
        Display.Notify("No Signature", "Please draw a signature before clicking OK.", Display2.Category.Error);
      return;
    }
    try
    {
      Rect bounds = this.inkCanvas.Strokes.GetBounds();
      double amount = 10.0;
      // Each side grows by 10, then X and Y are clamped at zero without shrinking the width. For
      // example, strokes at X=5 with width 100 become X=-5 with width 120, then X=0 with width
      // 120.
      bounds.Inflate(amount, amount);
      bounds.X = Math.Max(0.0, bounds.X);
      bounds.Y = Math.Max(0.0, bounds.Y);
      // The limit is checked after the margin is added, so the ink itself may span at most about
      // 280 by 180.
      if (bounds.Width > 300.0 || bounds.Height > 200.0)
      {
                Display.Notify("Error", "Signature is too large. Maximum dimensions are Width: 300px and Height: 200px. Please draw a smaller signature.", Display2.Category.Error);
        return;
      }
      this.SignatureFilePath = Path.Combine(Path.GetTempPath(), $"signature_{Guid.NewGuid()}.png");
      // At 96 DPI one device-independent unit equals one pixel, so the bitmap matches the bounds
      // rounded up.
      RenderTargetBitmap target = new RenderTargetBitmap((int) Math.Ceiling(bounds.Width), (int) Math.Ceiling(bounds.Height), 96.0, 96.0, PixelFormats.Pbgra32);
      DrawingVisual drawingVisual = new DrawingVisual();
      using (DrawingContext drawingContext = drawingVisual.RenderOpen())
      {
        drawingContext.DrawRectangle(Brushes.White, null, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        System.Windows.Media.Matrix matrix = new()
        {
          OffsetX = -bounds.X,
          OffsetY = -bounds.Y
        };
        // The strokes are cloned before being shifted by -X and -Y. This maps the crop origin to
        // the bitmap's top-left while the ink shown on screen stays where it is.
        StrokeCollection strokeCollection = this.inkCanvas.Strokes.Clone();
        strokeCollection.Transform(matrix, false);
        foreach (System.Windows.Ink.Stroke stroke in strokeCollection)
          stroke.Draw(drawingContext);
      }
      target.Render(drawingVisual);
      PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
      pngBitmapEncoder.Frames.Add(BitmapFrame.Create(target));
      using (FileStream fileStream = new FileStream(this.SignatureFilePath, FileMode.Create))
        pngBitmapEncoder.Save(fileStream);
      this.DialogResult = new bool?(true);
    }
    catch (Exception ex)
    {
            Display.Notify("Error", "Failed to save signature: " + ex.Message, Display2.Category.Error);
      this.SignatureFilePath = null;
    }
  }

  private void BtnCancel_Click(object sender, RoutedEventArgs e)
  {
    this.SignatureFilePath = null;
    this.DialogResult = new bool?(false);
  }

  private void BtnClear_Click(object sender, RoutedEventArgs e) => this.inkCanvas.Strokes.Clear();
}
