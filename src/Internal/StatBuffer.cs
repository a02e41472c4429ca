/*
 * Wraps serialized statistics bytes together with a retry count and the path of the file they were
 * last saved to or loaded from. SaveToFile writes the bytes as they are. LoadFromFile accepts
 * files with or without a leading 8-byte header, and returns null instead of throwing for
 * unreadable files or files outside the allowed size range.
 */
using System;

using System.IO;

namespace TorviVio.Internal
{
    internal class StatBuffer
    {
        private byte[] _rawBuffer;
        private int _sendRetryTimes;

        /// <summary>
        /// Null is rejected, so RawData is never null. The array is stored by reference.
        /// </summary>
        public StatBuffer(byte[] rawBuffer)
        {
            if (rawBuffer == null)
            {
                throw new ArgumentNullException("rawBuffer");            }
            _rawBuffer = rawBuffer;
        }

        public byte[] RawData
        {
            get { return _rawBuffer; }
        }

        public int RetryTimes
        {
            get { return _sendRetryTimes; }
            set
            {
                if (_sendRetryTimes != value)
                {
                    _sendRetryTimes = value;
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. Only IOException is caught, returning
        /// false; other exceptions pass to the caller. SavedFilePath is updated only when the write
        /// succeeds.
        /// </summary>
        public bool SaveToFile(string filePath)
        {
            FileStream fs = null;

            bool ret = false;
            try
            {
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                fs.Write(_rawBuffer, 0, _rawBuffer.Length);
                fs.Flush();
                ret = true;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
            if (ret)
            {
                SavedFilePath = filePath;
            }
            return ret;
        }

        public static StatBuffer LoadFromFile(string filePath)
        {
            // Returns null for a file shorter than 16 bytes, a file over 1 MB, or any exception
            // while reading, such as a missing file.
            byte[] header = new byte[8];
            byte[] fileContent = null;

            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (fs.Length > 1024 * 1024)
                {
                    // 文件长度大于1MB，异常数据
                }
                else if (fs.Length < 16)
                {
                    // 文件长度小于16则错误的数据格式
                    return null;
                }
                else 
                {
                    fs.Read(header, 0, header.Length);
                    // When the first four bytes match this fixed signature, all eight header bytes
                    // are dropped; otherwise they are kept as data. For example, a 100-byte file
                    // gives 92 bytes with the signature and 100 bytes without it.
                    if (header[0] == 0x1B && header[1] == 0x0C && header[2] == 0xA4 && header[3] == 0x60)
                    {
                        fileContent = new byte[fs.Length - header.Length];
                        fs.Read(fileContent, 0, fileContent.Length);
                    }
                    else
                    {
                        fileContent = new byte[fs.Length];
                        Array.Copy(header, fileContent, header.Length);
                        fs.Read(fileContent, header.Length, (int)fs.Length - header.Length);
                    }
                }
            }
            catch (Exception)
            {
                fileContent = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
            // Files over 1 MB reach this point with fileContent still null.
            if (fileContent == null)
            {
                return null;
            }
            return new StatBuffer(fileContent) { SavedFilePath = filePath };
        }

        public string SavedFilePath { get; private set; }
    }
}
