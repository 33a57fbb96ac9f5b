/*
 * Stores a proxy configuration, made of a proxy string and an enabled flag, as XML in a file named
 * proxy_setting.xml whose path PathTools resolves. Loading and writing each build a new FileXml
 * for that same path. Errors are logged as warnings and never thrown, and loading falls back to a
 * default ProxySetting, so callers never receive null.
 */
using Atom.Core.Data;
using NLog;
using System;

namespace Atom.Core.Security
{
    public static class ProxyManager
    {
        /// <summary>
        /// Fetches the class logger on every access instead of caching it in a field.
        /// </summary>
        private static Logger Logger => LogManager.GetCurrentClassLogger();

        public static ProxySetting LoadProxySetting()
        {
            ProxySetting proxySetting = null;

            try
            {
                FileXml<ProxySetting> fileXml = new FileXml<ProxySetting>(false)
                {
                    FilePath = GetProxySettingFile()
                };
                proxySetting = fileXml.Read();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Load proxy setting file error.");
            }

            // Reached both when Read returns null and when it throws, so a missing or unreadable
            // file yields defaults.
            if (proxySetting == null)
            {
                proxySetting = new ProxySetting();
            }

            return proxySetting;
        }

        public static void WriteProxySetting(ProxySetting setting)
        {
            // A null setting is ignored and any existing file stays unchanged.
            if (setting == null)
            {
                return;
            }

            try
            {
                FileXml<ProxySetting> fileXml = new FileXml<ProxySetting>(false)
                {
                    FilePath = GetProxySettingFile()
                };
                fileXml.Write(setting);
            }
            catch (Exception ex)
            {
                // The caller gets no signal that the save failed.
                Logger.Warn(ex, "Write proxy setting file error.");
            }
        }

        private static string GetProxySettingFile()
        {
            return PathTools.GetApplicationLocalAppDataPath("proxy_setting.xml");
        }
    }

    /// <summary>
    /// A new instance has a null ProxyString and ProxyEnable set to false.
    /// </summary>
    public class ProxySetting
    {
        private string proxyString;
        private bool proxyEnable;

        public ProxySetting()
        {
        }

        public string ProxyString
        {
            get { return proxyString; }
            set { proxyString = value; }
        }

        public bool ProxyEnable
        {
            get { return proxyEnable; }
            set { proxyEnable = value; }
        }
    }
}
