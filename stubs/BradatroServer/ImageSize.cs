// Stands in for the Bradatro web service: the width and height of a stored image, read from the
// header of a PNG, GIF, BMP or JPEG file.
using System.Buffers.Binary;

namespace BradatroServer;

public static class ImageSize
{
    public static (int Width, int Height)? Read(string path)
    {
        using var file = File.OpenRead(path);
        var head = new byte[26];
        if (file.Read(head, 0, head.Length) < 10)
            return null;
        var span = head.AsSpan();
        if (span.StartsWith(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }))
            return (BinaryPrimitives.ReadInt32BigEndian(span[16..]), BinaryPrimitives.ReadInt32BigEndian(span[20..]));
        if (span.StartsWith("GIF8"u8))
            return (BinaryPrimitives.ReadUInt16LittleEndian(span[6..]), BinaryPrimitives.ReadUInt16LittleEndian(span[8..]));
        if (span.StartsWith("BM"u8))
            return (BinaryPrimitives.ReadInt32LittleEndian(span[18..]), Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(span[22..])));
        if (head[0] == 0xFF && head[1] == 0xD8)
            return ReadJpeg(file);
        return null;
    }

    // Walks the JPEG segments to the first start-of-frame marker, which holds the size.
    private static (int Width, int Height)? ReadJpeg(Stream file)
    {
        file.Position = 2;
        var header = new byte[9];
        while (file.Read(header, 0, 4) == 4 && header[0] == 0xFF)
        {
            var marker = header[1];
            var length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
            {
                if (file.Read(header, 0, 5) < 5)
                    return null;
                return (BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(3)), BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(1)));
            }
            file.Position += length - 2;
        }
        return null;
    }
}
