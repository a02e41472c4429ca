/*
 * Holds the process-wide statistics settings in one instance created by Config. The caller
 * supplies the app name, version, cache folder and service URL, and the constructor gathers
 * machine facts once. It maps the OS version to a display name and takes the first valid adapter's
 * MAC, or a GUID kept under the application-data folder when no adapter is found. It prefers a
 * public IP fetched over HTTP and falls back to the adapter IP. Config must run before
 * GetSingleton is used, because GetSingleton returns null until then. The cache-folder helpers
 * create and list the statis_*.dat names that hold unsent data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Net;

namespace TorviVio
{
    /// <summary>
    /// 统计服务配置器
    /// </summary>
    public class Configurator
    {
        /// <summary>
        /// 配置程序的统计服务器地址、ID、版本及缓存路径信息
        /// </summary>
        /// <param name="appName">应用程序ID</param>
        /// <param name="appVersion">应用程序版本</param>
        /// <param name="cachePath">缓存路径</param>
        /// <param name="serivceUrl">服务器地址</param>
        /// <returns>配置成功返回true，若配置已存在，返回false</returns>
        public static bool Config(string appName, string appVersion, string cachePath, string serivceUrl)
        {
            // Only the first call builds the instance. Later calls keep the existing settings and
            // return false, even when their arguments differ.
            if (s_instance == null)
            {
                s_instance = new Configurator(appName, appVersion, cachePath, serivceUrl);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns null until Config has succeeded. The producer dereferences the result directly,
        /// so Config must come first.
        /// </summary>
        internal static Configurator GetSingleton()
        {
            return s_instance;
        }

        private Configurator(string appName, string appVersion, string cachePath, string serivceUrl)
        {
            AppName = appName;
            AppVersion = appVersion;
            AppCachePath = cachePath;
            ServiceUrl = serivceUrl;

            // 操作系统版本，默认设置为"Unknown Windows Edition"
            string strOSVersionName;
            GetOSVersionName(out strOSVersionName);
            PCOSVersion = strOSVersionName;

            // 网卡MAC地址
            string strIPAddress;
            string strMacAddress;
            // When no adapter is found, strIPAddress is empty. If no identifier could be read or
            // generated either, the method returns false and PCMACAddr stays unset.
            if (GetNetAdapterInfo(out strIPAddress, out strMacAddress))
            {
                PCMACAddr = strMacAddress;
            }

            // 公网出口IP
            string strPublicIp = GetPublicIp();
            // GetPublicIp returns null on any exception and an empty string when the response
            // holds no bracketed address. Both cases fall back to the adapter IP, which is empty
            // when no adapter was found.
            if (string.IsNullOrEmpty(strPublicIp))
            {
                PCIPAddress = strIPAddress;
            }
            else
            {
                PCIPAddress = strPublicIp;
            }
           
        }

        /// <summary>
        /// 获得操作系统的版本
        /// </summary>
        /// <param name="osVersionName">操作系统的版本，默认设置为"Unknown Windows Edition"</param>
        private void GetOSVersionName(out string osVersionName)
        {
            //获取操作系统的版本
            Version osVersion = Environment.OSVersion.Version;

            // Only the major/minor pairs listed here get a name. Any other pair, e.g. 10.0,
            // matches none of the branches and gets the unknown label.
            if (osVersion.Major == 5 && osVersion.Minor == 1)
            {
                osVersionName = "Windows XP";
            }
            else if (osVersion.Major == 5 && osVersion.Minor == 2)
            {
                osVersionName = "Windows XP(64bit)";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 0)
            {
                osVersionName = "Windows Vista";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 1)
            {
                osVersionName = "Windows 7";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 2)
            {
                osVersionName = "Windows 8";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 3)
            {
                osVersionName = "Windows 8.1";
            }
            else
            {
                osVersionName = "Unknown Windows Edition";
            }

        }

        // 获取网卡信息
        private bool GetNetAdapterInfo(out string ipAddress, out string macAddress)
        {
            // The first entry supplies both addresses, in whatever order GetValidNetworkInfos
            // returns them.
            List<NetadapterInfo> infos = NetadapterInfo.GetValidNetworkInfos();
            if (infos.Count > 0)
            {
                ipAddress = infos[0].IPAddress;
                macAddress = infos[0].MacAddress;

                return true;
            }
            else
            {
                // 如果查询不到本地网卡信息，那取一个GUID做SOLT在本地，做MAC地址
                ipAddress = "";
                macAddress ="";

                //登录数据库需要记录一个mac地址，如果本地没有保留，需要生成一个
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                // The fallback identifier lives in a fixed file under the roaming application-data
                // folder. Once written, the same GUID is reused across runs.
                string dummyHostInfoFilePath = Path.Combine(folderPath,"LanbetecAssistant\\dummyHostInfo.txt");

                if (File.Exists(dummyHostInfoFilePath))
                {
                    StreamReader reader = new StreamReader(dummyHostInfoFilePath);
                    // Only the first line is read. An empty file makes ReadLine return null, which
                    // is not equal to "". That skips the generation step below and makes the
                    // method return false.
                    macAddress = reader.ReadLine();
                    reader.Close();
                }

                if (macAddress == "")
                {
                    // A new GUID is made when the stored value is missing or an empty line. If
                    // writing fails, the exception is swallowed: the GUID is still used for this
                    // run, but a different one will be generated next time.
                    macAddress = Guid.NewGuid().ToString();
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(dummyHostInfoFilePath));
                        FileStream fs1 = new FileStream(dummyHostInfoFilePath, FileMode.Create, FileAccess.Write);
                        StreamWriter sw = new StreamWriter(fs1);
                        sw.WriteLine(macAddress);
                        sw.Close();
                        fs1.Close();
                    }
                    catch (Exception)
                    {
                        //donothing
                    }
                }
            }
            // True whenever some identifier is available, whether it is a real MAC or a generated
            // GUID.
            return !string.IsNullOrEmpty(macAddress);
        }

        private static string GetPublicIp()
        {
            Uri uri = new Uri("http://city.ip138.com/ip2city.asp");
            try 
            { 
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "get";
                using (Stream stream = req.GetResponse().GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        char[] charArray = new char[] { '[', ']' };
                        string responseStr = reader.ReadToEnd();
                        // Takes the first bracketed run of digits and dots in the response body.
                        // With no match, Value is empty, so the method returns "" rather than
                        // null.
                        System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(responseStr, "\\[(?<IP>[0-9\\.]*)\\]");
                        return match.Value.Trim(charArray);
                    }
                }
            }
            catch (Exception) { return null; }
        }
        internal string AppName { get; private set; }
        internal string AppVersion { get; private set; }
        internal string AppCachePath { get; private set; }
        internal string ServiceUrl { get; private set; }
        /// <summary>
        /// Public IP when one could be fetched, otherwise the first adapter's IP, or empty.
        /// </summary>
        internal string PCIPAddress { get; private set; }
        internal string PCOSVersion { get; private set; }
        internal string PCMACAddr { get; private set; }

        /// <summary>
        /// Set once by Config and never replaced afterwards.
        /// </summary>
        private static Configurator s_instance = null;

        internal string GetUniqueStatisticsFileName()
        {
            // FullName turns a relative cache path into an absolute one, based on the process
            // working directory.
            DirectoryInfo dirInfo = new DirectoryInfo(AppCachePath);

            Guid newGuid = Guid.NewGuid();
            string content = newGuid.ToString();
            int hash = content.GetHashCode();
            // Hex form of the GUID string's hash code, e.g. a hash of -1 formats as ffffffff and
            // gives statis_ffffffff.dat.
            string fileName = string.Format("statis_{0:x}.dat", hash);
            string filePath = Path.Combine(dirInfo.FullName, fileName);

            // New GUIDs are drawn until the path is free. The file itself is not created here; the
            // caller writes it.
            while (File.Exists(filePath))
            {
                newGuid = Guid.NewGuid();
                content = newGuid.ToString();
                hash = content.GetHashCode();
                fileName = string.Format("statis_{0:x}.dat", hash);
                filePath = Path.Combine(dirInfo.FullName, fileName);
            }

            return filePath;
        }

        /// <summary>
        /// Lists every statis_*.dat file in the cache folder. Any failure, such as a missing
        /// folder, returns null, which the producer treats the same as finding no files.
        /// </summary>
        internal string[] GetAllSavedStatisticsFileNames()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(AppCachePath);

            string[] results = null;
            try
            {
                results = Directory.GetFiles(dirInfo.FullName, "statis_*.dat");
            }
            catch (Exception)
            {
                return null;
            }
            return results;
        }
    }
}
