using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Obrefen.Support.ConnectApp
{
    public class ConfigrationManager : IConfigurationManager
    {
        public AppConfig AppConfig { get; set; }
        public string Environment { get; set; } = "Dev";

        public ConfigrationManager()
        {
            ReloadConfig();
        }


        public void ReloadConfig()
        {
            Stream _stream = null;
            try
            {
                #if DEBUG
                               Environment = "QA";
                #elif STAGE
                                Environment = "Stage";
                #elif UAT
                                Environment = "UAT";
                #elif TEST
                                Environment = "TEST";
                #else
                                Environment = "PROD";
                #endif
                var configName = "iSolve." + Environment + ".json";
                _stream = this.GetType().Assembly.GetManifestResourceStream($"Obrefen.Support.ConnectApp.Config.{configName}");
                using (StreamReader reader = new StreamReader(_stream))
                {
                    string configJsonString = reader.ReadToEnd();
                    AppConfig = JsonConvert.DeserializeObject<AppConfig>(configJsonString);

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>() { { "ConfigFile", "Failed to initilize AppConfig" } });
               

            }
            finally
            {
                if (_stream != null)
                {
                    _stream.Dispose();

                }
            }
        }
    }
}
