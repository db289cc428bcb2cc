/*
 * Compresses and decompresses gzip data held in byte arrays, decoding decompressed output as UTF-8
 * text. The callback overloads run a coroutine through Job.make that works in 4096-byte read
 * chunks or 1024-byte write chunks and can yield between them. The Immediately methods do the same
 * work in one call and return the result. ReadData and Flush catch and log stream exceptions and
 * report them as false, and every caller turns false into a null result.
 */
using System;
using System.Collections;
using System.IO;
using Ionic.Zlib;
using Pathfinding.Serialization.JsonFx;

public class GZipHelper : MonoSingleton<GZipHelper>
{
    /// <summary>
    /// Drops the error argument. Since DecompressData passes null as the error on every path, the
    /// caller only sees the text, or null on failure.
    /// </summary>
    public void Decompress(byte[] data, Action<string> cb)
    {
        Job.make(DecompressData(data, (errMsg, str) => { cb(str); }), true);
    }

    public void Decompress(byte[] data, Action<string, string> cb)
    {
        Job.make(DecompressData(data, cb), true);
    }

    public void Compress(byte[] data, Action<byte[]> cb, bool immediately = false)
    {
        Job.make(CompressData(data, cb, immediately), true);
    }

    /// <summary>
    /// Yields after each 4096-byte chunk, so a large payload is decompressed over several steps.
    /// Null input, a failed read or a failed flush all call back with null text and a null error,
    /// so callers can tell failure apart only by the null text.
    /// </summary>
    IEnumerator DecompressData(byte[] data, Action<string, string> cb)
    {
        if (data == null)
        {
            cb(null, null);

            yield break;
        }

        using (var output = new MemoryStream())
        {
            using (var msDecomp = new MemoryStream(data))
            using (var csDecomp = new GZipStream(msDecomp, CompressionMode.Decompress))
            {
                byte[] buffer = new byte[4096];
                int read;

                if (!ReadData(csDecomp, buffer, out read))
                {
                    cb(null, null);

                    yield break;
                }

                while (read > 0)
                {
                    output.Write(buffer, 0, read);

                    yield return null;

                    if (!ReadData(csDecomp, buffer, out read))
                    {
                        cb(null, null);

                        yield break;
                    }
                }

                if (!Flush(csDecomp))
                {
                    cb(null, null);

                    yield break;
                }
            }

            var bytes = output.ToArray();

            cb(null, new System.Text.UTF8Encoding().GetString(bytes, 0, bytes.Length));
        }
    }

    /// <summary>
    /// Runs the same loop as DecompressData without yielding. It returns null on null input or on
    /// any read or flush failure.
    /// </summary>
    public string DecompressImmediatelyToString(byte[] data)
    {
        if (data == null)
        {
            return null;
        }

        string result = null;

        using (var output = new MemoryStream())
        using (var msDecomp = new MemoryStream(data))
        using (var csDecomp = new GZipStream(msDecomp, CompressionMode.Decompress))
        {
            byte[] buffer = new byte[4096];
            int read;

            if (!ReadData(csDecomp, buffer, out read))
            {
                return null;
            }

            while (read > 0)
            {
                output.Write(buffer, 0, read);

                if (!ReadData(csDecomp, buffer, out read))
                {
                    return null;
                }
            }

            if (!Flush(csDecomp))
            {
                return null;
            }

            var bytes = output.ToArray();

            result = new System.Text.UTF8Encoding().GetString(bytes, 0, bytes.Length);
        }

        return result;
    }

    /// <summary>
    /// Like DecompressImmediatelyToString, but returns the raw decompressed bytes without UTF-8
    /// decoding.
    /// </summary>
    public byte[] DecompressImmediatelyToBytes(byte[] data)
    {
        if (data == null)
        {
            return null;
        }

        byte[] result = null;

        using (var output = new MemoryStream())
        using (var msDecomp = new MemoryStream(data))
        using (var csDecomp = new GZipStream(msDecomp, CompressionMode.Decompress))
        {
            byte[] buffer = new byte[4096];
            int read;

            if (!ReadData(csDecomp, buffer, out read))
            {
                return null;
            }

            while (read > 0)
            {
                output.Write(buffer, 0, read);

                if (!ReadData(csDecomp, buffer, out read))
                {
                    return null;
                }
            }

            if (!Flush(csDecomp))
            {
                return null;
            }

            result = output.ToArray();
        }

        return result;
    }
    
    
    /// <summary>
    /// read is set to 0 before the attempt, so a failed read leaves no stale count.
    /// </summary>
    bool ReadData(GZipStream csDecomp, byte[] buffer, out int read)
    {
        read = 0;

        try
        {
            read = csDecomp.Read(buffer, 0, buffer.Length);

            return true;
        }
        catch (Exception ex)
        {
            zalleZo.Error(this, ex.ToString());

            return false;
        }
    }

    bool Flush(GZipStream csDecomp)
    {
        try
        {
            csDecomp.Flush();

            return true;
        }
        catch (Exception ex)
        {
            zalleZo.Error(this, ex.ToString());

            return false;
        }
    }

    /// <summary>
    /// Copies data into a 1024-byte buffer and writes one chunk per loop pass, yielding between
    /// chunks unless immediately is set. lastIndex records the last filled slot, so for 2500 bytes
    /// the writes are 1024, 1024 and 452. An empty array skips the loop and goes straight to flush
    /// and the callback. The callback runs after the GZipStream's using block ends, so the
    /// compressed bytes are complete when read.
    /// </summary>
    IEnumerator CompressData(byte[] data, Action<byte[]> cb, bool immediately = false)
    {
        if (data == null)
        {
            cb(null);

            yield break;
        }

        using (var msCompress = new MemoryStream())
        {
            using (var gzCompress = new GZipStream(msCompress, CompressionMode.Compress))
            {
                byte[] buffer = new byte[1024]; // it may be better to read 1kb of data per one frame, for example.
                int lastIndex = 0;
                int index = 0;

                while (index <= data.Length - 1)
                {
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (index > data.Length - 1)
                        {
                            break;
                        }

                        buffer[i] = data[index];
                        index++;
                        lastIndex = i;
                    }

                    gzCompress.Write(buffer, 0, lastIndex + 1);

                    if (!immediately)
                    {
                        yield return null;
                    }
                }

                gzCompress.Flush();
            }

            cb(msCompress.ToArray());
        }
    }

}
