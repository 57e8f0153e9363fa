/*
 * Creates and holds the single current MatrixClient, picking its type from the hardware type in
 * the application settings. The static constructor registers mappings in LiteDB's global mapper
 * that write int[,,] and uint[,,] values as JSON text and read them back.
 */
using LiteDB;
using Newtonsoft.Json;
using TalvaBex.Enumerations;
using TalvaBex.Settings;

namespace TalvaBex
{
    public class MatrixClientManager
    {
        public static event MatrixClientCreatedEventHandler? MatrixClientCreated;

        static MatrixClientManager()
        {
            BsonMapper.Global.RegisterType<int[,,]>
            (
                serialize: (array) => JsonConvert.SerializeObject(array),
                deserialize: (array) => JsonConvert.DeserializeObject<int[,,]>(array)
            );

            BsonMapper.Global.RegisterType<uint[,,]>
            (
                serialize: (array) => JsonConvert.SerializeObject(array),
                deserialize: (array) => JsonConvert.DeserializeObject<uint[,,]>(array)
            );
        }

        public static MatrixClient? Client { get; private set; } = null;
        public static void Create()
        {
            // The previous client is disposed before it is replaced. PassiveMatrix and DevKit
            // share one client type, any other hardware type leaves Client null, and
            // MatrixClientCreated fires in every case, including with null.
            Client?.Dispose();
            AppSettings settings = GlobalVariables.ApplicationSettings;
            switch (settings.HardwareType)
            {
                case HardwareType.PassiveMatrix:
                case HardwareType.DevKit:
                    Client = new PassiveMatrixClient(settings);
                    break;

                case HardwareType.UniversalMatrix:
                    Client = new UniversalMatrixClient(settings);
                    break;

                default:
                    Client = null;
                    break;
            }

            MatrixClientCreated?.Invoke(Client);
        }

        /// <summary>
        /// Disposes without clearing Client, so the property still returns the disposed instance
        /// until Create runs again.
        /// </summary>
        public static void DisposeClient() => Client?.Dispose();
    }
}
