/*
 * Stores named frame layouts as JSON in a file chosen by hardware type, and reads, adds and
 * deletes them. Every file read goes through GetConfigurations. It creates the file with only the
 * built-in default layout when the file is missing, parses it, and sorts the entries by name. Add
 * and Delete read the current list first, because that read sets isTextUnparsable. They then
 * rewrite the whole file, or throw instead when the text could not be parsed. The default layout
 * is never stored by Add nor removed by Delete, and a lookup by an unknown name falls back to it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalvaBex.Enumerations;
using TalvaBex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TalvaBex.Helpers
{
    public class FrameConfigHelper
    {
        private const string DefaultConfigName = "Default";
        private const string EmptyFrameConfigurationName = "None";

        public const int DefaultMatrixColumns = 65;
        public const int DefaultMatrixRow = 21;
        private const string NoFrameProcessingString = "No Frame processing";
        private HardwareType hardwareType;
        /// <summary>
        /// Set when the last text parsed could not be read as layouts, so Add and Delete do not
        /// overwrite the file's layouts with the default.
        /// </summary>
        private bool isTextUnparsable;

        /// <summary>
        /// A relative name, so it resolves against the process's current directory; hardware types
        /// other than the two listed give an empty name.
        /// </summary>
        private string ConfigurationsFileName
        {
            get
            {
                string filename = string.Empty;
                switch (hardwareType)
                {
                    case HardwareType.DevKit:
                        filename = "framedevkit.json";
                        break;

                    case HardwareType.PassiveMatrix:
                        filename = "frame.json";
                        break;
                }

                return filename;
            }
        }

        public static string DefaultConfigurationName
        {
            get { return DefaultConfigName; }
        }

        public static string NoFrameProcessingConfigurationName
        {
            get { return NoFrameProcessingString; }
        }

        public static string EmptyFrameProcessingConfigurationName
        {
            get { return EmptyFrameConfigurationName; }
        }

        /// <summary>
        /// Each get builds a new object with its own PCM array, so a caller that changes the result
        /// does not change later defaults.
        /// </summary>
        public static FrameConfiguration Default
        {
            get
            {
                var result = new FrameConfiguration
                {
                    Name = DefaultConfigName,
                    DriveLines = DefaultMatrixColumns,
                    ScanLines = DefaultMatrixRow,
                    AdcValuesSignType = AdcValuesSignType.Unsigned,
                    FrameBits = 12,
                    DisplayRatio = 1.0,
                    PCM = new uint[FrameConfigHelper.DefaultMatrixColumns, FrameConfigHelper.DefaultMatrixRow, 2]
                };

                // Fills PCM as an identity map: slot 0 holds the first index and slot 1 the
                // second, so PCM[3, 7, 0] is 3 and PCM[3, 7, 1] is 7.
                for (int i = 0; i < result.PCM.GetLength(0); i++)
                {
                    for (int j = 0; j < result.PCM.GetLength(1); j++)
                    {
                        result.PCM[i, j, 0] = (uint)i;
                        result.PCM[i, j, 1] = (uint)j;
                    }
                }

                return result;
            }
        }

        public FrameConfigHelper(HardwareType hardwareType)
        {
            this.hardwareType = hardwareType;
        }

        /// <summary>
        /// Matches with exact, case-sensitive string equality; with no match, a null name, or an
        /// unparsable file, a fresh Default is returned.
        /// </summary>
        internal FrameConfiguration Get(string name)
        {
            var currents = GetConfigurations();
            foreach (var c in currents)
            {
                if (c.Name == name)
                {
                    return c;
                }
            }
            return Default;
        }

        public void Add(FrameConfiguration frameConfiguration)
        {
            if (frameConfiguration == null)
                throw new ArgumentNullException("frameConfiguration");

            // A layout carrying the default's name is ignored silently, so the built-in default
            // cannot be overridden in the file.
            var cfgName = frameConfiguration.Name;
            if (cfgName == DefaultConfigName)
                return;

            // Drops any stored layout of the same name, so adding an existing name replaces it
            // instead of duplicating it.
            var currents = GetConfigurations()
                           .Where(c => c.Name != cfgName)
                           .ToList();
            // Must come after GetConfigurations, which resets and sets the flag while parsing;
            // checking it earlier would see the previous read's state.
            if (isTextUnparsable) throw new InvalidDataException($"{ConfigurationsFileName} cannot be parsed and is left as it is.");

            currents.Add(frameConfiguration);

            var newconfigurations = new FrameConfigurations
            {
                Configurations = currents.ToArray()
            };

            // The whole file is replaced with indented UTF-8 text; the new entry sits last until
            // the next read sorts it.
            var filetext = JsonConvert.SerializeObject(newconfigurations, Formatting.Indented);
            WriteFile(filetext);
        }

        public void Delete(string name)
        {
            // Null, empty or the default's name leave the file untouched.
            if (string.IsNullOrEmpty(name))
                return;
            if (name == DefaultConfigName)
                return;
            var configs = GetConfigurations()
                .Where(c => c.Name != name);
            // The filter above runs only at ToArray, but GetConfigurations itself already ran, so
            // the flag reflects this read.
            if (isTextUnparsable) throw new InvalidDataException($"{ConfigurationsFileName} cannot be parsed and is left as it is.");

            var newconfigurations = new FrameConfigurations
            {
                Configurations = configs.ToArray()
            };
            var filetext = JsonConvert.SerializeObject(newconfigurations, Formatting.Indented);
            WriteFile(filetext);
        }

        /// <summary>
        /// Looks up the layout named in the saved application settings for the given hardware,
        /// falling back to Default.
        /// </summary>
        public static FrameConfiguration GetCurrentFrameConfiguration(HardwareType hardwareType)
        {
            var name = AppSettings.Default.FrameName;
            var helper = new FrameConfigHelper(hardwareType);
            return helper.Get(name);
        }

        /// <summary>
        /// Round-trips the JSON object through text so the same parser as the file read is used;
        /// this also updates isTextUnparsable.
        /// </summary>
        public FrameConfiguration[] GetConfigurations(JObject jsonConfigurations)
        {
            var result = TryParseJsonString(jsonConfigurations.ToString());

            if (result != null)
                Array.Sort(result, FrameConfigurationSorter);

            return result;
        }

        /// <summary>
        /// Unlike the file parser, this leaves isTextUnparsable alone; a failed parse yields a set
        /// named Default holding only the default layout, and a null result skips the sort.
        /// </summary>
        public UniversalFrameConfiguration? GetUniversalConfiguration(JObject jsonConfigurations)
        {
            var result = TryParseUniversalJsonString(jsonConfigurations.ToString());

            if (result != null)
                Array.Sort(result.Configurations, FrameConfigurationSorter);

            return result;
        }

        /// <summary>
        /// Orders by Name with string.CompareTo, which compares by culture rather than ordinal.
        /// </summary>
        private int FrameConfigurationSorter(FrameConfiguration element1, FrameConfiguration element2)
        {
            return element1.Name.CompareTo(element2.Name);
        }

        public FrameConfiguration[] GetConfigurations()
        {
            if (!File.Exists(ConfigurationsFileName))
            {
                CreateDefaultFile();
            }

            string jsonString = File.ReadAllText(ConfigurationsFileName);
            var result = TryParseJsonString(jsonString);

            if (result != null)
                Array.Sort(result, FrameConfigurationSorter);

            return result;
        }

        private void CreateDefaultFile()
        {
            var configs = new FrameConfigurations
            {
                Configurations = new FrameConfiguration[] { Default }
            };

            // Written without indentation; AppendAllText creates the file, since this runs only
            // when no file exists.
            var filetext = JsonConvert.SerializeObject(configs);
            File.AppendAllText(ConfigurationsFileName, filetext);
        }

        private void WriteFile(string text)
        {
            File.WriteAllText(ConfigurationsFileName, text, Encoding.UTF8);
        }

        /// <summary>
        /// Any exception from the deserializer is caught, so malformed text yields the single
        /// default layout and sets isTextUnparsable.
        /// </summary>
        private FrameConfiguration[] TryParseJsonString(string jsonString)
        {
            FrameConfigurations configs;
            isTextUnparsable = false;
            try
            {
                configs = JsonConvert.DeserializeObject<FrameConfigurations>(jsonString);
            }
            catch
            {
                isTextUnparsable = true;
                configs = new FrameConfigurations
                {
                    Configurations = new FrameConfiguration[] { Default }
                };
            }
            // An empty text or a JSON null gives no object, and then the default layout too.
            return configs?.Configurations ?? new FrameConfiguration[] { Default };
        }

        private UniversalFrameConfiguration? TryParseUniversalJsonString(string jsonString)
        {
            UniversalFrameConfiguration? configs;
            try
            {
                configs = JsonConvert.DeserializeObject<UniversalFrameConfiguration>(jsonString);
            }
            catch
            {
                configs = new UniversalFrameConfiguration
                {
                    UniversalConfigurationName = DefaultConfigName,
                    Configurations = new FrameConfiguration[] { Default }
                };
            }
            return configs;
        }
    }
}
