/*
 * Writes and reads a single-stream package made of a fixed magic header, a 16-byte package GUID,
 * and then records that each hold a 4-byte type, a 100-byte space-padded UTF-8 name, an 8-byte
 * size and the raw payload, closed by a 4-byte zero. Pack copies each element's file into the
 * output stream. Unpack checks the header, skips any package whose GUID is already listed, and
 * extracts every payload into its own temporary file. Integers use BitConverter's machine byte
 * order, so the packing and unpacking machines must share the same endianness.
 */
using System.Buffers;
using NLog;

namespace UpdateLibrary;

public static class UpdateManager
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Both sides use these bytes as the header, and Unpack rejects any stream that does not start
    /// with them.
    /// </summary>
    private static readonly byte[] _magicValue = "EldalinUnifiedProtectionPackage"u8.ToArray();

    /// <summary>
    /// Распаковывает поступающий на вход поток во временные файлы.
    /// </summary>
    /// <param name="input">Входной поток.</param>
    /// <param name="packageIds">Перечень ID обновлений, которые уже установлены.</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <returns>Координаты файлов, помещённых во временный каталог.</returns>
    public static async Task<(IEnumerable<UpdateElement>, Guid)> Unpack(Stream input, Guid[] packageIds,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Scratch buffer shared by the header fields and by the payload copy, which moves at most
        // 512 bytes per chunk.
        byte[] buffer = new byte[512];

        await input.ReadExactlyAsync(buffer, 0, _magicValue.Length, cancellationToken);

        if (!buffer[.._magicValue.Length].SequenceEqual(_magicValue))
            throw new UnpackException("Invalid package (not contains magic header)");

        _logger.Info("Valid package header detected.");

        cancellationToken.ThrowIfCancellationRequested();

        await input.ReadExactlyAsync(buffer, 0, 16, cancellationToken);

        var packageId = new Guid(buffer[..16]);

        _logger.Info($"Package ID: {packageId}");

        // An already installed package yields no elements but still reports its ID.
        if (packageIds.Contains(packageId))
            return ([], packageId);

        var result = new List<UpdateElement>();

        while (cancellationToken.IsCancellationRequested == false)
        {
            _logger.Info("Reading element...");

            await input.ReadExactlyAsync(buffer, 0, 4, cancellationToken);

            int typeValue = BitConverter.ToInt32(buffer, 0);

            // Zero is the terminator written by Pack and matches no element kind.
            if (typeValue == 0)
            {
                // конец файла
                _logger.Info("End of file marker detected.");
                break;
            }

            var type = (EElementType)typeValue;

            _logger.Info($"Found element, type: {type}");

            await input.ReadExactlyAsync(buffer, 0, 100, cancellationToken);

            // This strips the padding spaces added by Pack; names longer than 100 bytes were cut
            // when packed.
            string name = System.Text.Encoding.UTF8.GetString(buffer, 0, 100).TrimEnd();

            await input.ReadExactlyAsync(buffer, 0, 8, cancellationToken);

            long size = BitConverter.ToInt64(buffer, 0);

            UpdateElement info = new UpdateElement
            {
                Type = type,
                Name = name,
                Size = size
            };

            _logger.Info($"Element {name} ({size} bytes) detected.");

            result.Add(info);

            // Each element gets its own new temporary file, and the caller receives that file's
            // location through Path.
            string tempPath = Path.GetTempFileName();

            await using var tempStream = File.OpenWrite(tempPath);

            while (size > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // For example, a size of 1200 reads at most 512, then 512, then 176 bytes; a
                // shorter read simply loops again.
                int read = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(size, buffer.Length)), cancellationToken);

                if (read == 0)
                    throw new UnpackException("Unexpected end of package");

                await tempStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);

                size -= read;
            }

            info.Path = tempPath;
        }

        // A cancellation caught by the loop condition ends the loop, so this line raises it
        // instead of returning a partial list.
        cancellationToken.ThrowIfCancellationRequested();

        return (result, packageId);
    }

    /// <summary>
    /// Упаковывает переданые файлы в выходной поток.
    /// </summary>
    public static async Task Pack(Stream output, IEnumerable<UpdateElement> elements)
    {
        ArgumentNullException.ThrowIfNull(output);
        ArgumentNullException.ThrowIfNull(elements);
        // Only an empty output stream is accepted, and reading Length requires a seekable stream.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(output.Length, 0L, "Output stream is not empty");
        ArgumentOutOfRangeException.ThrowIfLessThan(elements.Count(), 1, "No elements to pack");

        await output.WriteAsync(_magicValue);
        // A fresh GUID identifies this package; Unpack rebuilds it from the same 16 bytes.
        await output.WriteAsync(Guid.NewGuid().ToByteArray());

        foreach (UpdateElement element in elements)
        {
            await output.WriteAsync(BitConverter.GetBytes((int)element.Type));

            var name = System.Text.Encoding.UTF8.GetBytes(element.Name);

            if (name.Length > 100)
                name = name[..100];

            await output.WriteAsync(name);

            for (int i = name.Length; i < 100; i++)
                output.WriteByte(0x20);

            // Unpack reads exactly this stored Size in payload bytes, so it must match the length
            // of the file copied below.
            await output.WriteAsync(BitConverter.GetBytes(element.Size));

            await using var elementStream = File.OpenRead(element.Path);

            await elementStream.CopyToAsync(output);
        }

        // A zero type that stops Unpack's read loop.
        await output.WriteAsync(BitConverter.GetBytes(0));
    }
}
