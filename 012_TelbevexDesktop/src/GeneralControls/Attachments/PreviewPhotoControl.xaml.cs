/*
 * Takes a photo with a webcam through FlashCap. The control forwards each button click to the
 * PreviewPhoto_VM in its DataContext, and clicks do nothing if the DataContext is some other type.
 * Init must be called first with the UI dispatcher. It enumerates cameras into
 * App.FlashCapAvailableDevices when that cache is empty, chooses a device index and starts it.
 * Each frame arrives in OnFrameCaptured, is decoded on the dispatcher, and replaces the preview
 * image. CapturePhoto stops the device, writes the last shown frame to a PNG in the temp folder
 * and switches to confirmation mode. ConfirmPhoto or TryAgain then either raise PhotoAccepted or
 * discard the file and restart the same device. Cleanup stops and disposes the device.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop;
using Telbevex.WpfInterop;
using FlashCap;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public partial class PreviewPhotoControl : UserControl
    {
        public PreviewPhotoControl()
        {
            InitializeComponent();

            btnCancel.Click += BtnCancel_Click;
            btnCapture.Click += BtnCapture_Click;
            btnNextCamera.Click += BtnNext_Click;
            btnUsePhoto.Click += BtnUsePhoto_Click;
            btnTryAgain.Click += BtnTryAgain_Click;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PreviewPhoto_VM)?.Cancel();
        }

        private void BtnCapture_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PreviewPhoto_VM)?.CapturePhoto();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PreviewPhoto_VM)?.NextCamera();
        }

        private void BtnUsePhoto_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PreviewPhoto_VM)?.ConfirmPhoto();
        }

        private void BtnTryAgain_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PreviewPhoto_VM)?.TryAgain();
        }
    }

    /// <summary>
    /// Camera state is shared through App: the device list and the current index outlive this view
    /// model, so a later Init reuses both the enumeration and the index choice.
    /// </summary>
    public class PreviewPhoto_VM : WpfInterop.Base_VM
    {
        private Dispatcher? _dispatcher;
        private CaptureDevice? _captureDevice;
        private CaptureDeviceDescriptor? _currentDeviceDescriptor;
        private VideoCharacteristics? _currentCharacteristics;
        private int _frameWidth;
        private int _frameHeight;
        /// <summary>
        /// Counts frames since the last StartCameraAsync. It limits per-frame diagnostics to the
        /// first five frames and triggers the header analysis and debug save on the first.
        /// </summary>
        private int _frameCount;
        /// <summary>
        /// Gates OnFrameCaptured. It is cleared before any stop so that frames arriving during a
        /// stop are dropped, and set before any start so that the first frames are not lost.
        /// </summary>
        private bool _isCapturing;
        private ImageSource? _previewImage;
        private bool _IsPreviewPhotoVisible;
        private bool _IsMultipleCameraAvailablePhotoVisible;
        private string _StatusMessage = "Initializing camera...";
        private string _CameraName = "";
        private string _DiagnosticInfo = "";
        private bool _IsConfirmationMode;

        /// <summary>
        /// Fires when user accepts the captured photo
        /// </summary>
        public event EventHandler? PhotoAccepted;

        /// <summary>
        /// Fires when user cancels the camera
        /// </summary>
        public event EventHandler? CancelClicked;

        /// <summary>
        /// The image displayed in the preview area
        /// </summary>
        public ImageSource? PreviewPhotoWritableBitmap
        {
            get => _previewImage;
            // Set only on the UI thread, either from the frame callback's dispatched work or from
            // the UI-side callers Init and NextCamera. CapturePhoto reads it there as the photo to
            // save.
            private set
            {
                _previewImage = value;
                RaisePropertyChanged(nameof(PreviewPhotoWritableBitmap));
            }
        }

        /// <summary>
        /// Path to the captured photo file (set after capture)
        /// </summary>
        public string? ResultPhotoPath { get; private set; }

        public bool IsPreviewPhotoVisible
        {
            get => _IsPreviewPhotoVisible;
            set { _IsPreviewPhotoVisible = value; RaisePropertyChanged(nameof(IsPreviewPhotoVisible)); }
        }

        public bool IsMultipleCameraAvailablePhotoVisible
        {
            get => _IsMultipleCameraAvailablePhotoVisible;
            set { _IsMultipleCameraAvailablePhotoVisible = value; RaisePropertyChanged(nameof(IsMultipleCameraAvailablePhotoVisible)); }
        }

        /// <summary>
        /// The setter also raises IsPreviewMode, because that property is derived from this one and
        /// its bindings would not refresh otherwise.
        /// </summary>
        public bool IsConfirmationMode
        {
            get => _IsConfirmationMode;
            set
            {
                _IsConfirmationMode = value;
                RaisePropertyChanged(nameof(IsConfirmationMode));
                RaisePropertyChanged(nameof(IsPreviewMode));
            }
        }

        public bool IsPreviewMode => !IsConfirmationMode;

        public string StatusMessage
        {
            get => _StatusMessage;
            set { _StatusMessage = value; RaisePropertyChanged(nameof(StatusMessage)); }
        }

        public string CameraName
        {
            get => _CameraName;
            set { _CameraName = value; RaisePropertyChanged(nameof(CameraName)); }
        }

        public string DiagnosticInfo
        {
            get => _DiagnosticInfo;
            set { _DiagnosticInfo = value; RaisePropertyChanged(nameof(DiagnosticInfo)); }
        }

        /// <summary>
        /// Posted asynchronously, so it can be called from the capture callback without blocking.
        /// Before Init sets _dispatcher the message is dropped. Each message replaces the previous
        /// one, so DiagnosticInfo shows only the latest line.
        /// </summary>
        private void LogDiagnostic(string message)
        {
            _dispatcher?.InvokeAsync(() => DiagnosticInfo = message);
        }
        #region Code to get images from webcam and use for image capture
        private void SetAvailableCameras()
        {
            try
            {
                LogDiagnostic("Enumerating capture devices...");
                // Devices that report no video modes are filtered out, so StartCameraAsync can
                // fall back to Characteristics.First() on any listed device.
                var descriptors = new CaptureDevices().EnumerateDescriptors()
                    .Where(d => d.Characteristics.Length > 0)
                    .ToList();

                LogDiagnostic($"Found {descriptors.Count} camera(s)");
                foreach (var d in descriptors)
                {
                    LogDiagnostic($"  - {d.Name}: {d.Characteristics.Length} modes");
                }

                App.FlashCapAvailableDevices = descriptors;
            }
            catch (Exception ex)
            {
                LogDiagnostic($"Camera enumeration failed: {ex.Message}");
                Display.Notify("Camera Error", $"Failed to enumerate cameras: {ex.Message}", Display2.Category.Error);
                // On failure the cache becomes an empty list. Init then reports that no cameras
                // were found, and because the list is empty the next Init enumerates again.
                App.FlashCapAvailableDevices = [];
            }
        }

        /// <summary>
        /// Initialize the camera capture.
        /// Call this after the control is loaded and visible.
        /// </summary>
        public async Task Init(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            LogDiagnostic("Initializing camera capture...");

            try
            {
                // Enumerate cameras (only if not already done)
                if (App.FlashCapAvailableDevices == null ||  App.FlashCapAvailableDevices.Count == 0)
                {
                    SetAvailableCameras();
                }

                var descriptors = App.FlashCapAvailableDevices;

                // The switch-camera visibility and the default index are both derived from the
                // device list before it is checked for emptiness.
                IsMultipleCameraAvailablePhotoVisible = Base.Business.CameraChoiceRules.ShowSwitch(descriptors.Count);
                // Pick the default camera
                App.FlashCapCurrentDeviceIndex = Base.Business.CameraChoiceRules.DefaultIndex(
                    descriptors.Select(d => d.Name).ToList());


                // With no devices the method ends here after clearing the busy status, leaving no
                // device opened and no preview.
                if (App.FlashCapAvailableDevices.Count == 0)
                {
                    StatusMessage = "No cameras found";
                    LogDiagnostic("No cameras detected on this device");
                    Display.Notify("Camera Error", "No cameras were detected on this device.", Display2.Category.Error);
                    Update_Busy_Status(false, "");
                    return;
                }

                await StartCameraAsync();
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by StartCameraAsync land here, so a failed start shows a
                // message and clears the preview instead of propagating to the caller.
                StatusMessage = "Camera initialization failed";
                LogDiagnostic($"Init failed: {ex}");
                Display.Notify("Camera Error", ex.Message, Display2.Category.Error);
                PreviewPhotoWritableBitmap = null;
            }
            // Reached after both success and failure, so the busy indicator is cleared on every
            // path except an exception thrown by the catch block itself.
            Update_Busy_Status(false, "");
        }

        private async Task StartCameraAsync()
        {
            try
            {
                // Stop existing camera
                await StopCameraAsync();

                _currentDeviceDescriptor = App.FlashCapAvailableDevices[App.FlashCapCurrentDeviceIndex];
                CameraName = _currentDeviceDescriptor.Name;
                LogDiagnostic($"Opening camera: {CameraName}");
                StatusMessage = $"Starting {CameraName}...";

                // Log the first available characteristics
                LogDiagnostic($"Available video modes ({_currentDeviceDescriptor.Characteristics.Length}):");
                foreach (var c in _currentDeviceDescriptor.Characteristics.Take(5))
                {
                    LogDiagnostic($"  {c.Width}x{c.Height} @ {c.FramesPerSecond:F1}fps - {c.PixelFormat}");
                }

                // Select highest resolution up to 1080p
                _currentCharacteristics = _currentDeviceDescriptor.Characteristics
                    .Where(c => c.Width <= 1920 && c.Height <= 1080)
                    .OrderByDescending(c => c.Width * c.Height)
                    .ThenByDescending(c => c.FramesPerSecond)
                    .FirstOrDefault() ?? _currentDeviceDescriptor.Characteristics.First();

                _frameWidth = _currentCharacteristics.Width;
                _frameHeight = _currentCharacteristics.Height;
                // Resetting the count means the first frame of every start, including after a
                // camera switch, is analysed and saved again.
                _frameCount = 0;

                LogDiagnostic($"Selected: {_frameWidth}x{_frameHeight} @ {_currentCharacteristics.FramesPerSecond:F1}fps - {_currentCharacteristics.PixelFormat}");

                // Open device - frames are delivered to OnFrameCaptured for display
                LogDiagnostic("Opening capture device...");
                _captureDevice = await _currentDeviceDescriptor.OpenAsync(
                    _currentCharacteristics,
                    OnFrameCaptured);

                LogDiagnostic("Starting capture...");
                // Set before StartAsync so that frames delivered as soon as the device starts are
                // not discarded by the gate in OnFrameCaptured.
                _isCapturing = true;
                await _captureDevice.StartAsync();

                LogDiagnostic("Camera started successfully");
                StatusMessage = "";
            }
            catch (Exception ex)
            {
                LogDiagnostic($"StartCamera failed: {ex}");
                StatusMessage = $"Failed: {ex.Message}";
                // Rethrown after the status is set so that Init and NextCamera can run their own
                // recovery and notifications.
                throw;
            }
        }

        /// <summary>
        /// Called by the capture device for each frame. The decoding into a WPF image is posted
        /// through the dispatcher because the preview property is bound to the UI.
        /// </summary>
        private void OnFrameCaptured(PixelBufferScope bufferScope)
        {
            if (!_isCapturing) return;

            try
            {
                _frameCount++;

                // CopyImage gives us the encoded image (with header)
                byte[]? bmpData = null;
                // The copy is a byte array owned by this method, so it stays valid inside the
                // dispatched lambda after the buffer scope ends.
                bmpData = bufferScope.Buffer.CopyImage();

                // Debug: Log first frame and analyze
                if (_frameCount == 1)
                {
                    AnalyzeBmpHeader(bmpData);
                    SaveDebugFrame(bmpData);
                }

                if (_frameCount <= 5)
                {
                    LogDiagnostic($"Frame {_frameCount}: {bmpData.Length}b");
                }

                // Display on UI thread using BitmapImage
                _dispatcher?.BeginInvoke(() =>
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = new MemoryStream(bmpData);
                        // OnLoad makes EndInit read the whole stream at once, so the image does
                        // not depend on the MemoryStream afterwards.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        bitmap.Freeze(); // Make it cross-thread safe
                        PreviewPhotoWritableBitmap = bitmap;

                        // The lambda reads _frameCount when it runs, which may already be higher
                        // than the frame it decoded if more frames arrived meanwhile.
                        if (_frameCount <= 5)
                            LogDiagnostic($"Frame {_frameCount}: {bitmap.PixelWidth}x{bitmap.PixelHeight} displayed");
                    }
                    catch (Exception ex)
                    {
                        if (_frameCount <= 5)
                            LogDiagnostic($"BitmapImage error: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                if (_frameCount <= 5)
                    LogDiagnostic($"Frame error: {ex.Message}");
            }
        }

        /// <summary>
        /// Parses the standard BMP layout for diagnostics only; every failure is logged and
        /// swallowed so the frame still displays.
        /// </summary>
        private void AnalyzeBmpHeader(byte[] bmpData)
        {
            try
            {
                // 54 bytes is the 14-byte file header plus the 40-byte info header, the minimum
                // needed for the fields read below.
                if (bmpData.Length < 54)
                {
                    LogDiagnostic($"BMP too small: {bmpData.Length} bytes");
                    return;
                }

                string signature = System.Text.Encoding.ASCII.GetString(bmpData, 0, 2);
                // Offsets follow the BMP headers: file size at 2, pixel-data offset at 10, width
                // at 18, height at 22, bits per pixel at 28 and compression at 30.
                int fileSize = BitConverter.ToInt32(bmpData, 2);
                int dataOffset = BitConverter.ToInt32(bmpData, 10);
                int width = BitConverter.ToInt32(bmpData, 18);
                int height = BitConverter.ToInt32(bmpData, 22);
                short bpp = BitConverter.ToInt16(bmpData, 28);
                int compression = BitConverter.ToInt32(bmpData, 30);

                LogDiagnostic($"BMP Header: sig={signature}, size={fileSize}, offset={dataOffset}");
                LogDiagnostic($"BMP Info: {width}x{height}, {bpp}bpp, comp={compression}");

                // Check first pixel bytes
                if (bmpData.Length > dataOffset + 10)
                {
                    byte[] firstPixels = new byte[10];
                    Array.Copy(bmpData, dataOffset, firstPixels, 0, 10);
                    LogDiagnostic($"First pixels: {BitConverter.ToString(firstPixels)}");
                }
            }
            catch (Exception ex)
            {
                LogDiagnostic($"Header parse error: {ex.Message}");
            }
        }

        private void SaveDebugFrame(byte[] bmpData)
        {
            try
            {
                // The fixed name means each camera start overwrites the previous debug frame
                // rather than adding files.
                string debugPath = Path.Combine(App.MyDocumentsTemp(), "flashcap_debug_frame.bmp");
                File.WriteAllBytes(debugPath, bmpData);
                LogDiagnostic($"DEBUG: Saved frame to {debugPath}");
            }
            catch (Exception ex)
            {
                LogDiagnostic($"DEBUG save error: {ex.Message}");
            }
        }

        private async Task StopCameraAsync()
        {
            _isCapturing = false;
            if (_captureDevice != null)
            {
                try
                {
                    LogDiagnostic("Stopping camera...");
                    // The device is stopped, then disposed, and the field is nulled even if either
                    // step throws, so the next start always opens a fresh device.
                    await _captureDevice.StopAsync();
                    await _captureDevice.DisposeAsync();
                    LogDiagnostic("Camera stopped");
                }
                catch (Exception ex)
                {
                    LogDiagnostic($"Stop error: {ex.Message}");
                }
                _captureDevice = null;
            }
        }

        public void Cancel()
        {
            // Only raises the event; the device keeps running until Cleanup is called.
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Async void, so callers cannot await the stop; the busy status it sets is not cleared in
        /// this method.
        /// </summary>
        public async void Cleanup()
        {
            this.ProgressHeader = "Closing";
            Update_Busy_Status(true, "Closing...");
            await StopCameraAsync();
        }

        public async void NextCamera()
        {
            // With zero or one device there is nothing to switch to, and the method returns before
            // touching the busy status.
            if (App.FlashCapAvailableDevices == null || App.FlashCapAvailableDevices.Count <= 1)
                return;

            Update_Busy_Status(true, "Switching camera...");

            int previous = App.FlashCapCurrentDeviceIndex;
            App.FlashCapCurrentDeviceIndex = Base.Business.CameraChoiceRules.Next(
                previous, App.FlashCapAvailableDevices.Count);

            // Clear current preview while switching
            PreviewPhotoWritableBitmap = null;

            try
            {
                await StartCameraAsync();
            }
            catch (Exception ex)
            {
                LogDiagnostic($"Switch failed: {ex.Message}");
                Display.Notify("Camera Error", "Could not switch to the other camera." +
                    Environment.NewLine + Environment.NewLine + ex.Message,
                    Display2.Category.Error);
                // The previous index is restored and that camera restarted. If that also fails,
                // the failure is only logged and no camera runs.
                App.FlashCapCurrentDeviceIndex = previous;
                try { await StartCameraAsync(); }
                catch (Exception ex2) { LogDiagnostic($"Restart failed: {ex2.Message}"); }
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        public async void CapturePhoto()
        {
            this.ProgressHeader = "Capturing";
            Update_Busy_Status(true, "Capturing Photo...");
            try
            {
                if (_captureDevice != null)
                {
                    LogDiagnostic($"Capturing photo... ({_frameCount} frames captured)");

                    // The device is stopped but not disposed, so TryAgain and the no-frame path
                    // can restart the same device with StartAsync.
                    _isCapturing = false;
                    await _captureDevice.StopAsync();

                    // A random number in the name keeps a retry from writing over an earlier
                    // capture's file.
                    ResultPhotoPath = Path.Combine(App.MyDocumentsTemp(), $"photo_{Base.Helpers.GetRandomNumber()}.png");

                    // Encoding runs on the UI thread because PreviewPhotoWritableBitmap is set
                    // from there. If no frame was ever shown, no file is written and the
                    // preview is resumed instead of entering confirmation mode.
                    bool saved = await _dispatcher!.InvokeAsync(() =>
                    {
                        var bitmap = PreviewPhotoWritableBitmap as BitmapSource;
                        if (bitmap != null)
                        {
                            using var fileStream = new FileStream(ResultPhotoPath!, FileMode.Create);
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));
                            encoder.Save(fileStream);
                        }
                        return bitmap != null;
                    });

                    if (!saved)
                    {
                        ResultPhotoPath = null;
                        LogDiagnostic("No frame available to capture");
                        _isCapturing = true;
                        await _captureDevice.StartAsync();
                        return;
                    }

                    LogDiagnostic($"Photo captured: {ResultPhotoPath}");

                    // Set only after a file was written, so confirmation mode always has a
                    // ResultPhotoPath to offer.
                    IsConfirmationMode = true;
                }
            }
            catch (Exception ex)
            {
                LogDiagnostic($"Capture error: {ex}");
                Display.Notify("Capture Error", $"Failed to capture photo: {ex.Message}", Display2.Category.Error);
            }
            finally
            {
                // Runs after every path, including the early return when no frame was available.
                Update_Busy_Status(false, "");
            }
        }

        public void ConfirmPhoto()
        {
            LogDiagnostic($"Photo confirmed: {ResultPhotoPath}");
            // Listeners read ResultPhotoPath for the saved PNG; this method neither copies nor
            // deletes it.
            PhotoAccepted?.Invoke(this, EventArgs.Empty);
        }

        public async void TryAgain()
        {
            // Clean up temp photo file
            if (!string.IsNullOrEmpty(ResultPhotoPath) && File.Exists(ResultPhotoPath))
            {
                try
                {
                    File.Delete(ResultPhotoPath);
                    LogDiagnostic($"Deleted temp photo: {ResultPhotoPath}");
                }
                catch (Exception ex)
                {
                    LogDiagnostic($"Failed to delete temp photo: {ex.Message}");
                }
                // The path is cleared even when the delete fails, so the file is no longer tracked
                // either way.
                ResultPhotoPath = null;
            }

            // Leaving confirmation mode before the restart puts the preview layout back while the
            // camera comes up.
            IsConfirmationMode = false;

            // Restart camera capture
            Update_Busy_Status(true, "Restarting camera...");
            // Reuses the device that CapturePhoto stopped. If none is open, only the mode and busy
            // status change.
            if (_captureDevice != null)
            {
                try
                {
                    _isCapturing = true;
                    await _captureDevice.StartAsync();
                    LogDiagnostic("Camera restarted for retry");
                }
                catch (Exception ex)
                {
                    _isCapturing = false;
                    LogDiagnostic($"Restart failed: {ex}");
                    Display.Notify("Camera Error", $"Failed to restart camera: {ex.Message}", Display2.Category.Error);
                }
            }
            Update_Busy_Status(false, "");
        }
        #endregion
    }
}
