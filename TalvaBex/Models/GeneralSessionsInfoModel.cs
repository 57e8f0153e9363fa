using Newtonsoft.Json;
using TalvaBex.DataCompression;
using TalvaBex.DeviceSession;
using TalvaBex.Enumerations;
using TalvaBex.UniversalBoardSettings;
using System.Text;

namespace TalvaBex.Models
{
    /// <summary>
    /// Database-friendly version of <see cref="TalvaBex.DeviceSession.GeneralSessionsInfo"/> container.
    /// </summary>
    public class GeneralSessionsInfoModel
    {
        /// <summary>
        /// Database primary key.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Version of the firmware.
        /// </summary>
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// Version of the GUI.
        /// </summary>
        public string GUIVersion { get; set; }
        /// <summary>
        /// Type of the hardware that was used to make measurements.
        /// </summary>
        public HardwareType SelectedHardwareType { get; set; }
        /// <summary>
        /// Serialized json array of <see cref="UniversalMatrixFileData"/>.
        /// </summary>
        public byte[] ExtraData { get; set; }
        /// <summary>
        /// Version of the writer that wrote data to the database.
        /// </summary>
        public string DbFileWriterVersion { get; set; }
        /// <summary>
        /// Version of the writer that wrote data to the csv file.
        /// </summary>
        public string CsvFileWriterVersion { get; set; }
        /// <summary>
        /// Date and time of <see cref="TalvaBex.DeviceSession.GeneralSessionsInfo"/> creation.
        /// </summary>
        public DateTime FileDate { get; set; }

        /// <summary>
        /// Id is not copied, as the runtime object has no key.
        /// </summary>
        public static explicit operator GeneralSessionsInfo(GeneralSessionsInfoModel genSessionInfoModel)
        {
            // Decompress global data
            byte[] decompressed = GZipCompression.DecompressData(genSessionInfoModel.ExtraData);
            // convert to string; data that does not decompress (null) is read as no text
            string str = Encoding.UTF8.GetString(decompressed ?? Array.Empty<byte>());
            // deserialize
            List<UniversalMatrixFileData>? universalBoardSettings = null;
            // Bad JSON, or no text, leaves ExtraData null instead of failing the whole conversion.
            try
            {
                universalBoardSettings = JsonConvert.DeserializeObject<List<UniversalMatrixFileData>>(str);
            }
            catch
            {

            }

            return new GeneralSessionsInfo()
            {
                GUIVersion = genSessionInfoModel.GUIVersion,
                FirmwareVersion = genSessionInfoModel.FirmwareVersion,
                DatabaseWriterVersion = genSessionInfoModel.DbFileWriterVersion,
                CsvFileWriterVersion = genSessionInfoModel.CsvFileWriterVersion,
                SelectedHardwareType = genSessionInfoModel.SelectedHardwareType!,
                FileDate = genSessionInfoModel.FileDate,
                ExtraData = universalBoardSettings
            };
        }

        public static explicit operator GeneralSessionsInfoModel(GeneralSessionsInfo genSessionInfo)
        {
            // A null list serialises as "null", and reading that back also gives null.
            string str = JsonConvert.SerializeObject(genSessionInfo.ExtraData);
            byte[] serializedData = Encoding.UTF8.GetBytes(str);
            var compressedBoardSettings = GZipCompression.CompressData(serializedData);

            return new GeneralSessionsInfoModel()
            {
                GUIVersion = genSessionInfo.GUIVersion.ToString(),
                FirmwareVersion = genSessionInfo.FirmwareVersion.ToString(),
                DbFileWriterVersion = genSessionInfo.DatabaseWriterVersion.ToString(),
                CsvFileWriterVersion = genSessionInfo.CsvFileWriterVersion.ToString(),
                SelectedHardwareType = genSessionInfo.SelectedHardwareType,
                FileDate = genSessionInfo.FileDate,
                ExtraData = compressedBoardSettings,
            };
        }
    }
}
