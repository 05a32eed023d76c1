/*
 * Carries one added file's name, extension, length and raw bytes as plain settable properties.
 */
namespace Telbevex.Base.Business
{
    public class FileAddition
    {
        public int Length { get; set; }
        public string? Filename { get; set; }
        public string? FileExtension { get; set; }
        public byte[]? BinaryData { get; set; }
    }
}
