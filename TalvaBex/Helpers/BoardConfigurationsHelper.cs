/*
 * Parses line-based device configuration text made of key=value lines into board and stream
 * configuration objects, and publishes the key, group and type strings used in that text as static
 * read-only properties. Each 'name' line opens a new current item, and the type, group, units,
 * value, maxvalue and minvalue lines after it fill that item, so a name line must come before
 * them. ParseGlobalBoardConfiguration also starts a new stream whenever an item's name equals the
 * stream key. GetFreeStreamId and GetFrameProcessingNames then work on the resulting stream list.
 * Both parsers return null if anything inside them throws.
 */
using TalvaBex.UniversalBoardSettings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvaBex.Helpers
{
    /// <summary>
    /// Класс, инкапсулирующий в себе все действия, необходимые для настройки конфигурации платы
    /// </summary>
    public class BoardConfigurationsHelper
    {
        #region === Константы ===
        /// <summary>
        /// Marker text for an empty parameter; the parsers in this class do not test for it and
        /// store it like any other value.
        /// </summary>
        private const string configNoneValue = @"none";

        /// <summary>
        /// Of all the keys below, the parsers here compare only configKeyStreamId against item
        /// names; the rest are passed on unchanged through the public properties.
        /// </summary>
        private const string configKeyBoardName = @"Board name";
        private const string configKeyFirmwareVersion = @"Firmware version";
        private const string configKeyBoardSerialNumber = @"Board serial";
        private const string configKeyBoardMaxFilePartSize = @"Max file part";
        private const string configKeyBoardEnabledBoardTypesIds = @"Possible analog ID";

        /// <summary>
        /// An item name that matches this text exactly, including case, makes
        /// ParseGlobalBoardConfiguration start a new StreamConfiguration; 'Stream id' would not
        /// match and would become an ordinary board item.
        /// </summary>
        private const string configKeyStreamId = @"Stream ID";
        private const string configKeyWiFiAPName = @"WiFi AP name";
        private const string configKeyWiFiPassword = @"WiFi password";
        private const string configKeyBoardCanId = @"CAN_Id";
        private const string configKeyAllowedCanId1 = @"CAN Master Id_1";
        private const string configKeyAllowedCanId2 = @"CAN Master Id_2";
        private const string configKeyAllowedCanId3 = @"CAN Master Id_3";
        private const string configKeyAllowedCanId4 = @"CAN Master Id_4";

        private const string configKeyStreamWidth = @"Width";
        private const string configKeyStreamHeight = @"Height";
        private const string configKeyStreamEnableFrameProcessing = @"Use JSON";
        private const string configKeyStreamEnableInBoardFrameProcessing = @"Use JSON on board";
        private const string configKeyStreamReferenceVoltage = @"Reference voltage";
        private const string configKeyStreamScansToCapture = @"Scans to capture";
        private const string configKeyStreamMaxFrequency = @"Max frequency";

        /// <summary>
        /// ParameterGroupName receives the raw text of a 'group=' line; the parsers do not check
        /// that text against these group names.
        /// </summary>
        private const string configGroupMainSettings = @"main";
        private const string configGroupCanProtocol = @"can";
        private const string configGroupStreamSettings = @"stream";
        private const string configGroupFilterSettigns = @"filter";
        private const string configGroupCalibrationSettings = @"calibration";

        /// <summary>
        /// Типы параметров в конфигурационных данных
        /// </summary>
        private const string configUintDataType = @"uint";
        /// <summary>
        /// ParameterType gets the text of a 'type=' line verbatim; no parser here rejects values
        /// outside these five strings.
        /// </summary>
        private const string configFloatDataType = @"float";
        private const string configBooleanDataType = @"bool";
        private const string configStringDataType = @"text";
        private const string configByteSequenceDataType = @"sequence";

        /// <summary>
        /// Параметры, которые относятся к фильтрам
        /// </summary>
        private const string configKeyFilterType = @"Filter type";
        /// <summary>
        /// The filter and calibration keys are not interpreted by this class; they are only
        /// published through the matching ConfigKey properties.
        /// </summary>
        private const string configKeyMovingAverageFilterWindow = @"Moving average window";
        private const string configKeyMovingAverageCumulativeCoefficent = @"Moving average cumulative coefficient";
        private const string configKeyMovingAverageWeightedWindow = @"Moving average weighted window";
        private const string configKeyMedianFilterWindow = @"Median window";
        private const string configKeyKalmanFilterSpeed = @"Kalman filter speed";
        private const string configKeyKalmanFilterError = @"Kalman filter error";

        /// <summary>
        /// Параметры, которые относятся к калибровке и конвертации единиц измерения
        /// </summary>
        private const string configKeyCalibrationEnable = @"Calibration";
        private const string configKeyCalibrationUnitsCoversionEnable = @"Units transform";
        private const string configKeyCalibrationMeasureUnitName = @"Units name";
        private const string configKeyCalibrationUnitsMultiplier = @"Units multiplier";

        private const string configKeyCalibrationUnitsOffset = @"Units shift";



        #endregion

        #region === Свойства ===

        /// <summary>
        /// Некоое значение параметра, которое означает, что этот параметр - пустой
        /// </summary>
        public static string ConfigNoneValue => configNoneValue;

        /// <summary>
        /// Тип параметров - значения типов
        /// </summary>
        public static string ConfigUintDataType => configUintDataType;
        public static string ConfigFloatDataType => configFloatDataType;
        public static string ConfigBooleanDataType => configBooleanDataType;
        public static string ConfigStringDataType => configStringDataType;
        public static string ConfigSequenceDataType => configByteSequenceDataType;

        /// <summary>
        /// Ключи глобальных параметров - общие для всей платы
        /// </summary>
        public static string ConfigKeyBoardName => configKeyBoardName;
        /// <summary>
        /// Each property returns the same private constant, so callers compare against exactly the
        /// text the parsers see.
        /// </summary>
        public static string ConfigKeyFirmwareVersion => configKeyFirmwareVersion;
        public static string ConfigKeyBoardSerialNumber => configKeyBoardSerialNumber;
        public static string ConfigKeyBoardMaxFilePartSize => configKeyBoardMaxFilePartSize;
        public static string ConfigKeyBoardEnabledBoardTypeIds => configKeyBoardEnabledBoardTypesIds;
        public static string ConfigKeyStreamId => configKeyStreamId;
        public static string ConfigKeyWiFiAPName => configKeyWiFiAPName;
        public static string ConfigKeyWiFiPassword => configKeyWiFiPassword;
        public static string ConfigKeyBoardCanId => configKeyBoardCanId;
        public static string ConfigKeyAllowedCanId1 => configKeyAllowedCanId1;
        public static string ConfigKeyAllowedCanId2 => configKeyAllowedCanId2;
        public static string ConfigKeyAllowedCanId3 => configKeyAllowedCanId3;
        public static string ConfigKeyAllowedCanId4 => configKeyAllowedCanId4;

        /// <summary>
        /// Группы параметров в конфигурации
        /// </summary>
        public static string ConfigGroupMainSettings => configGroupMainSettings;
        public static string ConfigGroupCanProtocol => configGroupCanProtocol;
        public static string ConfigGroupStreamSettings => configGroupStreamSettings;
        public static string ConfigGroupFilterSettigns => configGroupFilterSettigns;
        public static string ConfigGroupCalibrationSettings => configGroupCalibrationSettings;

        /// <summary>
        /// Параметры, которые относятся к фильтрам
        /// </summary>
        public static string ConfigKeyFilterType => configKeyFilterType;
        public static string ConfigKeyMovingAverageFilterWindowSize => configKeyMovingAverageFilterWindow;
        public static string ConfigKeyMovingAverageCumulativeCoefficent => configKeyMovingAverageCumulativeCoefficent;
        public static string ConfigKeyMovingAverageWeightedWindow => configKeyMovingAverageWeightedWindow;
        public static string ConfigKeyMedianFilterWindowSize => configKeyMedianFilterWindow;
        public static string ConfigKeyKalmanFilterSpeed => configKeyKalmanFilterSpeed;
        public static string ConfigKeyKalmanFilterError => configKeyKalmanFilterError;

        /// <summary>
        /// Параметры, которые относятся к потоку
        /// </summary>        
        public static string ConfigKeyStreamWidth => configKeyStreamWidth;
        public static string ConfigKeyStreamHeight => configKeyStreamHeight;
        public static string ConfigKeyStreamEnableFrameProcessing => configKeyStreamEnableFrameProcessing;
        public static string ConfigKeyStreamEnableInBoardFrameProcessing => configKeyStreamEnableInBoardFrameProcessing;
        public static string ConfigKeyStreamReferenceVoltage => configKeyStreamReferenceVoltage;
        public static string ConfigKeyStreamScansToCapture => configKeyStreamScansToCapture;
        public static string ConfigKeyStreamMaxFrequency => configKeyStreamMaxFrequency;

        /// <summary>
        /// Параметры, которые относятся к калибровке и конвертации единиц измерения
        /// </summary>
        public static string ConfigKeyCalibrationEnable => configKeyCalibrationEnable;
        public static string ConfigKeyCalibrationUnitsCoversionEnable => configKeyCalibrationUnitsCoversionEnable;
        public static string ConfigKeyCalibrationMeasureUnitName => configKeyCalibrationMeasureUnitName;
        public static string ConfigKeyCalibrationUnitsMultiplier => configKeyCalibrationUnitsMultiplier;
        public static string ConfigKeyCalibrationUnitsOffset => configKeyCalibrationUnitsOffset;

        #endregion

        #region === Методы ===

        /// <summary>
        /// Метод для парсинга общих конфигурационных данных устройства
        /// </summary>
        /// <param name="configurationFile">Строка с конфигурационным файлом</param>
        /// <returns>Готовый объект с конфигурацией устройства</returns>
        public static UniversalBoardConfiguration ParseGlobalBoardConfiguration(string configurationFile)
        {
            // Any exception while parsing is turned into a null return, so callers must handle
            // null as well as an empty configuration.
            try
            {
                // The result is created before the input check, so null or empty text yields an
                // empty configuration rather than null.
                UniversalBoardConfiguration result = new UniversalBoardConfiguration();

                if (string.IsNullOrEmpty(configurationFile))
                    return result;

                // Получаем отдельные строки с конфигурацией
                string[] configurationLines = configurationFile.Split(new char[] { '\r', '\n' });

                /// параметр для хранения текущей группы
                BoardConfigurationItem? currentConfigurationItem = null;
                /// параметр для хранения текущего описания потока, сделано для упрощения чтения конфигурационной строки
                StreamConfiguration? currentStreamConfiguration = null;
               // Both current pointers last across lines: a later ordinary board item replaces
               // currentConfigurationItem, but currentStreamConfiguration still refers to the last
               // stream opened.
               foreach (string configurationLine in configurationLines)
                {
                    if (configurationLine == null)
                        continue;

                    // Only a '#' in the very first column marks a comment; '  #x=1' has a leading
                    // space, is not skipped and is parsed as a key of '  #x'.
                    if (configurationLine.StartsWith("#"))
                        continue;

                    // Splitting on '\r' and '\n' separately leaves an empty string inside every
                    // CRLF pair; such lines split into zero parts here and are dropped by the
                    // length check. RemoveEmptyEntries also turns 'a==b' into two parts, 'a' and
                    // 'b'.
                    string[] configurationParameters = configurationLine.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    // Only lines with exactly one key and one value are used: 'value=' gives one
                    // part and 'value=1=2' gives three, so an empty value can't be set and a value
                    // containing '=' is skipped.
                    if (configurationParameters.Length != 2)
                        continue;

                    // Keys are lower-cased, so 'Name', 'NAME' and 'name' all match, while values
                    // keep their case; keys that are not listed fall through the switch and are
                    // ignored.
                    switch (configurationParameters[0].ToLower())
                    {
                        //Считываем имя отдельного элемента конфигурации
                        case "name":
                            //Имя потока более сложное, проверим, это поток или конфигурация платы
                            if (configurationParameters[1] == configKeyStreamId)
                            {
                                //Это поток - создадим объект потока, добавим его к основной конфигурации
                                currentStreamConfiguration = new StreamConfiguration();
                                // The stream is added to the result before its ids are known;
                                // AnalogModuleId and StreamId are filled in later by this item's
                                // 'value' line.
                                result.StreamConfigurations.Add(currentStreamConfiguration);
                                //Создадим элемент потока и установим его как текущий
                                currentConfigurationItem = new StreamConfigurationItem(configurationParameters[1]);
                            }
                            else
                            {
                                //Это просто конфигурация - создадим элемент конфигурации платы
                                currentConfigurationItem = new BoardConfigurationItem(configurationParameters[1]);
                                //И добавим его в конфигрурацию платы
                                result.BoardConfiguration.Add(currentConfigurationItem);
                            }
                            break;

                        case "type":
                            // Like the other field cases, this writes to whichever item the latest
                            // name line opened; a repeated key replaces the earlier value. A field
                            // line that comes before any name line dereferences a null item, and
                            // the outer catch then returns null.
                            currentConfigurationItem!.ParameterType = configurationParameters[1];
                            break;

                        case "group":
                            //Установка имени группы для текущего итема конфигурации, для того что бы UI мог нормально сгруппировать все
                            currentConfigurationItem!.ParameterGroupName = configurationParameters[1];
                            break;

                        case "units":
                            currentConfigurationItem!.MeasureUnitName = configurationParameters[1];
                            break;

                        case "value":
                            // Only an item opened by a 'Stream ID' name line is a
                            // StreamConfigurationItem here, so only its value is parsed into ids;
                            // every other item goes straight to the finally block.
                            try
                            {
                                //Управляющий байт потока это особый случай confgigurationItem
                                if ((currentConfigurationItem is StreamConfigurationItem) && (currentConfigurationItem.ParameterName == configKeyStreamId))
                                {
                                    // The value has the form module.stream: '2.5' sets
                                    // AnalogModuleId to 2 and StreamId to 5, while '25' or '2.5.1'
                                    // fails the length check and leaves both ids unchanged.
                                    string[] streamValues = configurationParameters[1].Split('.');
                                    if (streamValues.Length == 2)
                                    {
                                        // With '2.x', AnalogModuleId is already 2 when the second
                                        // conversion throws; the empty catch swallows the error
                                        // and StreamId keeps its previous value.
                                        currentStreamConfiguration!.AnalogModuleId = Convert.ToInt32(streamValues[0]);
                                        currentStreamConfiguration.StreamId = Convert.ToInt32(streamValues[1]);
                                    }
                                }

                            }
                            catch { }
                            finally
                            {
                                // The finally block stores the raw text for stream and board items
                                // alike, even when the id conversion failed, so ParameterValue
                                // holds what the file said, for example '2.5'.
                                currentConfigurationItem!.ParameterValue = configurationParameters[1];
                            }

                            break;

                        case "maxvalue":
                            // Max and min are kept as strings; nothing here checks that they are
                            // numeric or that min is not above max.
                            currentConfigurationItem!.ParameterMaxValue = configurationParameters[1];
                            break;

                        case "minvalue":
                            currentConfigurationItem!.ParameterMinValue = configurationParameters[1];
                            break;
                    } //end switch
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Метод, позволяющий распарсить конфигурацию потока, считанную с устройства.
        /// </summary>
        /// <param name="configurationFile"></param>
        /// <returns></returns>
        public static StreamConfiguration ParseStreamConfiguration(string configurationFile)
        {
            // Uses the same line rules and the same null-on-exception result as the global parser,
            // but every named item goes into one StreamConfiguration, and a 'Stream ID' name gets
            // no special handling, so no ids are parsed from its value.
            try
            {
                StreamConfiguration result = new StreamConfiguration();
                // Empty or null text gives an empty StreamConfiguration, not null.
                if (string.IsNullOrEmpty(configurationFile))
                    return result;

                string[] configurationLines = configurationFile.Split(new char[] { '\r', '\n' });

                /// параметр для хранения текущей группы
                StreamConfigurationItem? currentConfigurationItem = null;

                foreach (string configurationLine in configurationLines)
                {
                    if (configurationLine == null)
                        continue;

                    if (configurationLine.StartsWith("#"))
                        continue;

                    // Lines are filtered and split exactly as in ParseGlobalBoardConfiguration:
                    // comment lines, CRLF gaps and lines without exactly two parts are skipped.
                    string[] configurationParameters = configurationLine.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (configurationParameters.Length != 2)
                        continue;

                    switch (configurationParameters[0].ToLower())
                    {
                        //Считываем имя отдельного элемента конфигурации
                        case "name":
                            // A new item is created for each name line, even one that repeats an
                            // earlier name.
                            currentConfigurationItem = new StreamConfigurationItem(configurationParameters[1]);
                            result.Add(currentConfigurationItem);
                            break;

                        case "type":
                            // If a field line comes before any name line, the null item throws and
                            // the outer catch makes the whole result null.
                            currentConfigurationItem!.ParameterType = configurationParameters[1];
                            break;

                        case "group":
                            //Установка имени группы для текущего итема конфигурации, для того что бы UI мог нормально сгруппировать все
                            currentConfigurationItem!.ParameterGroupName = configurationParameters[1];
                            break;

                        case "units":
                            currentConfigurationItem!.MeasureUnitName = configurationParameters[1];
                            break;

                        case "value":
                            // The value is stored verbatim; unlike the global parser, no ids are
                            // extracted from it.
                            currentConfigurationItem!.ParameterValue = configurationParameters[1];
                            break;

                        case "maxvalue":
                            currentConfigurationItem!.ParameterMaxValue = configurationParameters[1];
                            break;
                        case "minvalue":
                            currentConfigurationItem!.ParameterMinValue = configurationParameters[1];
                            break;
                    } //end switch
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Метод, позволяющий найти свободный идентификатор для нового потока
        /// </summary>
        /// <param name="boardConfiguration">Текущая конфигурация платы</param>
        /// <returns>Возвращает свободный номер потока</returns>
        public static int GetFreeStreamId(UniversalBoardConfiguration boardConfiguration)
        {
            // Counting starts at 1, so the result is the lowest unused id from 1 upward; with
            // streams numbered 1, 2 and 4 the loop rejects 1 and 2, finds 3 free and returns it.
            int freeStreamId = 1;
            // A null configuration is treated as having no streams, so 1 is returned.
            if (boardConfiguration == null)
                return freeStreamId;

            // Each candidate rescans every stream, so the cost grows with the number of streams
            // times the number of ids tried; the first gap ends the search.
            while (boardConfiguration.StreamConfigurations.Any(cfg => cfg.StreamId == freeStreamId))
            {
                freeStreamId++;
            }

            return freeStreamId;
        }

        /// <summary>
        /// Метод, позволяющий составить список фреймов, используемых в потоках текущей конфигурации
        /// </summary>
        /// <param name="boardConfiguration"></param>
        /// <returns></returns>
        public static List<string> GetFrameProcessingNames(UniversalBoardConfiguration boardConfiguration)
        {
            //Составим список из тех JSON-конфигураций фрейма, которые используются в текущей конфигурации устройства
            List<string> names = new List<string>() { FrameConfigHelper.EmptyFrameProcessingConfigurationName };
            // The name taken from FrameConfigHelper is the first entry even when the configuration
            // is null or has no streams.
            if (boardConfiguration != null)
            {
                foreach (StreamConfiguration streamConfig in boardConfiguration.StreamConfigurations)
                {
                    string frameName = streamConfig.FrameConfigurationName;
                    // The linear Contains check keeps the list free of duplicates in first-seen
                    // order: streams using frames 'A', 'B', 'A' give the FrameConfigHelper name
                    // followed by 'A' and 'B', and a stream whose frame equals that first name
                    // adds nothing.
                    if (names.Contains(frameName))
                        continue;

                    names.Add(frameName);

                }
            }
            return names;
        }
        #endregion
    }
}
