// Stand-in for FlashCap (camera capture, not served here): a plain device layer that finds no cameras.
namespace FlashCap;

public enum PixelFormats
{
    Unknown,
    RGB24,
    RGB32,
    ARGB32,
    UYVY,
    YUYV,
    JPEG,
    PNG,
}

/// <summary>One video mode a device offers.</summary>
public sealed class VideoCharacteristics
{
    public VideoCharacteristics(PixelFormats pixelFormat, int width, int height, double framesPerSecond)
    {
        PixelFormat = pixelFormat;
        Width = width;
        Height = height;
        FramesPerSecond = framesPerSecond;
    }

    public PixelFormats PixelFormat { get; }
    public int Width { get; }
    public int Height { get; }
    public double FramesPerSecond { get; }

    public override string ToString() => $"{Width}x{Height} [{PixelFormat}, {FramesPerSecond:F1}fps]";
}

/// <summary>Lists the capture devices of this machine. The stand-in has no device layer, so it finds none.</summary>
public sealed class CaptureDevices
{
    public IEnumerable<CaptureDeviceDescriptor> EnumerateDescriptors() => [];
}

public abstract class CaptureDeviceDescriptor
{
    public abstract string Name { get; }
    public abstract VideoCharacteristics[] Characteristics { get; }

    public abstract Task<CaptureDevice> OpenAsync(VideoCharacteristics characteristics, Action<PixelBufferScope> pixelBufferArrived);

    public override string ToString() => Name;
}

public abstract class CaptureDevice : IAsyncDisposable
{
    public abstract Task StartAsync();
    public abstract Task StopAsync();
    public abstract ValueTask DisposeAsync();
}

/// <summary>A frame, valid only during the callback that receives it.</summary>
public sealed class PixelBufferScope
{
    public PixelBufferScope(PixelBuffer buffer) => Buffer = buffer;

    public PixelBuffer Buffer { get; }
}

public sealed class PixelBuffer
{
    readonly byte[] _image;

    public PixelBuffer(byte[] image) => _image = image;

    /// <summary>A copy of the frame as an encoded image (a bitmap with its header).</summary>
    public byte[] CopyImage() => (byte[])_image.Clone();
}
